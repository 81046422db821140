namespace BrataRen.Framework.Services.StoreSystem
{
    /// <summary>
    /// Abstract class for Store system configuration. Derive and Add your keys/settings here.
    ///
    /// Required Fields 
    /// 
    /// Store keys ##########################################################################
    /// GOOGLE_STOREKEY    - Google Play store key
    /// ###################################################################################
    /// 
    /// 
    /// Product keys ########################################################################
    /// 
    /// All product keys here are STORE PRODUCT KEYS. 
    /// NOT A GAME PRODUCT KEYS.
    /// 
    /// Need to add to Google Play first.
    /// 
    /// You also need to insert this keys to store.json file located in Assets/Resources/GameData/ as:
    /// (e.g) {"root":[{"id":"my_product_1"}, {"id":"some_product"}]}
    /// 
    /// 
    /// (e.g) product 1 data:
	///         {"root":[
    ///                 {       "id": "coin_package_1",
	///                         "title": "COIN PACKAGE",
	///                         "price": 0.99,
	///                         "amount": "5000",
	///                         "type":"COIN",
	///                         "isIAP": false,
	///                         "priceCurrency": "USD"
	///                 }
	///           ]}
	/// 
	/// title                     => Title of the product
	/// price                     => Price of the product. Always in "USD"
	/// amount                    => Amount of the reward given for consumable
	/// type                      => Currency type of reward
	/// isIAP                     => Check whether this product is one-time IAP or not.
	/// priceCurrency             => Primary currency type of the product.
	/// 
	/// End of product keys ###################################################################
	/// </summary>
	public abstract class Config {
        // KEYS - Required to set values on subclasses
		public abstract string GOOGLE_STOREKEY{ get; }
		// End of keys
		
		// Keys #####################################################
		const string IS_FIRST_PURCHASE_KEY = "purchase_is_first_purchase";
		// End of keys ##############################################
	}
}
