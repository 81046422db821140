/*
 * Creates Data Class for storeItems.
 * 
 * */

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Prime31;

namespace BrataRen.Framework.Services.Store{
	public class StoreItemData{
		// Read from JSON
		public string id;
		public string title;
		public string iconPath;
		public double price;
		public string amount;
		public string amountFormatted;
		public bool isPurchased;
		public double amountMult;
		public bool isIAP;
		
		/// <summary>
		/// StringEnumConverter lets JSON give enum values by name, such as "COIN" in the store.json
		/// sample.
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public StoreItemType type;

		public string currencyCode;
		
		[JsonConverter(typeof(StringEnumConverter))]
		public PriceCurrency priceCurrency;

		public int tierPrice;
		
		// Store Purchase data
		public string priceText;
		public string currencySymbol;

		public string currencyText;
		
		public bool includeInStore;

        // Platform Specific IAP data
        public GoogleSkuInfo storeData;
		/// <summary>
		/// Set by AndroidStoreAdapter after a successful purchase; PurchaseVerifier reads its token
		/// and signature.
		/// </summary>
		public GooglePurchase purchaseData;

		/// <summary>
		/// Called for each queried SKU that matches this item's id. Only isIAP items take the
		/// store's price as priceText. All three currency fields are set to the SKU's currency
		/// code, and the SKU is kept for PurchaseVerifier.
		/// </summary>
		public void PopulateFromStore(GoogleSkuInfo androidSKU){
			// --------- Android SKU -----------
            if(isIAP)
                priceText = androidSKU.price;
			currencySymbol = androidSKU.priceCurrencyCode;
			currencyText = androidSKU.priceCurrencyCode;
			currencyCode = androidSKU.priceCurrencyCode;
			this.storeData = androidSKU;
		}
	}
}
