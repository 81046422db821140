namespace BrataRen.Framework.Services.Store {

	public enum StoreError {
		PRODUCTS_NOT_FETCHED,
		PRODUCT_NOT_AVAILABLE,
		PURCHASE_CANCELLED,
		ALREADY_OWNED,
		STORE_ERROR
	}

	// type of the reward a product gives, as store.json names it
	public enum StoreItemType {
		REMOVE_ADS,
		STARTER_PACK
	}

	public enum PriceCurrency {
		USD
	}

	public delegate void OnPurchaseProductHandler(StoreItemData product);

	/// <summary>
	/// A request to the store. StoreManager executes one at a time, and destroys it when it completes.
	/// </summary>
	public interface IStoreRequest {
		void Execute();
		void Destroy();
	}
}
