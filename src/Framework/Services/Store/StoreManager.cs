/*
 * Base for platform store adapters. Awake loads the product catalogue from
 * Resources/GameData/store.json into storeItems, and store operations run one at a time through a
 * FIFO request queue. MakeRequest enqueues a request and starts it only when none is active.
 * Subclasses must call OnRequestComplete exactly once when a request ends, which unsubscribes it
 * through Destroy and starts the next one. The isFetchingProducts and isPurchasingProduct flags
 * come from the active request's type. The class also keeps starter-pack and cheater flags in the
 * game database and maps StoreError values to display text.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using Newtonsoft.Json;

using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.StoreSystem;

namespace BrataRen.Framework.Services.Store{

	public abstract class StoreManager: IProvider
	{	
		// Abstract ================================================================

		public abstract event OnPurchaseProductHandler OnPurchaseProduct;

		/// <summary>
		/// Fetches all store items (from your defined list) from store.<br/>
		/// Do not forget to initialize "store.json" file<br/>
		/// </summary>
        public abstract void FetchStoreItem(System.Action<bool> callback, System.Action<string> restoreItemCB);

		public abstract void RestorePurchases(Action<bool, StoreItemData[]> callback);

		/// <summary>
		/// Accessor method to invoke purchase request for the store
		/// </summary>
		/// <param name="productID">Product I.D.</param>
		/// <param name="confirmCallback">Success callback. Will have return parameter for check boxes if item is confirmed</param>
		/// <param name="failureCallback">Failure callback.</param>
		public abstract void PurchaseStoreItemWithID(string productID, Func<StoreItemData, bool> confirmCallback, 
		                                             Action<StoreError> failureCallback, Action<StoreItemData, string> onFinishedPurchase);
		
		// Variables ==============================================================
		protected Queue<IStoreRequest> _requestQueue = new Queue<IStoreRequest>();
		/// <summary>
		/// Null when idle; non-null means a request has been executed and not yet completed.
		/// </summary>
		protected IStoreRequest _currentRequest;

		// Getters & Setters ======================================================
		/// <summary>
		/// Gets a value indicating whether this <see cref="StoreManager"/> can make purchase.<br/>
		/// Will use that value to enable or disable the purchase UI button.
		/// </summary>
		/// <value><c>true</c> if can make purchase; otherwise, <c>false</c>.</value>
              
        public virtual bool canMakePurchase { get; protected set; }
       

		/// <summary>
		/// Gets a value indicating whether this instance did fetch products from the store.<br/>
		/// Note: Android is not requiring fetching data. This value will be always true on Android<br/>
		/// side.
		/// </summary>
		/// <value><c>true</c> if did fetch products; otherwise, <c>false</c>.</value>
		public bool didFetchProducts{
			// True as soon as Awake has loaded store.json, whether or not the store query has run.
			get{return !(this.storeItems == null);}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is fetching products.
		/// </summary>
		/// <value><c>true</c> if is fetching products; otherwise, <c>false</c>.</value>
		public bool isFetchingProducts{
			// False while a QueryInventory is only waiting in the queue, because only the active
			// request is checked.
			get{ return _currentRequest is QueryInventory;}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is purchasing product.
		/// </summary>
		/// <value><c>true</c> if is purchasing product; otherwise, <c>false</c>.</value>
		public bool isPurchasingProduct{
			get{ return _currentRequest is Purchase;}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is restoring products.
		/// </summary>
		/// <value><c>true</c> if is restoring products; otherwise, <c>false</c>.</value>
		public bool isRestoringPurchases{
			get {return false;}
		}

		/// <summary>
		/// Gets the store items. Stores all products stored in "store.json" file
		/// </summary>
		/// <value>The store items.</value>
		public List<StoreItemData> storeItems{
			get;
			protected set;
		}
		
		// Universal methods ======================================================
		
		/// <summary>
		/// MonoBehaviur methods
		/// Awake = Populates all store items from JSON file.
		/// </summary>
		public virtual void Awake(){
			// Resources.Load returns null if the asset is missing, and the next line then throws.
			// The JSON must be an object with a root array, as StoreData expects.
			TextAsset file = Resources.Load<TextAsset>("GameData/store");
			this.storeItems = (JsonConvert.DeserializeObject<StoreData>(file.text)).root;
		}

		/// <summary>
		/// Dummy start method
		/// </summary>
		public virtual void Start(){}

		/// <summary>
		/// Removes any observer from store. You must call this method at UnityEngine.OnDestroyMethod();
		/// </summary>
		public virtual void Destroy(){}

		// Accessor Methods ========================================================
		
		/// <summary>
		/// Accessor method to get a store item with a certain I.D.
		/// </summary>
		/// <returns>The store item with specifed identifier.</returns>
		/// <param name="id">Store Identifier.</param>
		public StoreItemData GetStoreItemWithID(string id){
			// Linear search in which the first item with an ordinally equal id wins, so duplicate
			// ids in store.json shadow later entries. Returns null before Awake or when no id
			// matches.
			if (this.storeItems != null) {
				foreach (StoreItemData store in this.storeItems) {
					if (string.Equals(store.id, id)) {
						return store;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Accessor method to get the store items.
		/// </summary>
		/// <returns>The store items.</returns>
		public List<StoreItemData> GetStoreItems(){
			// Returns the live list itself, so a caller's changes affect later lookups.
			return this.storeItems;
		}
		
		// Internal methods =========================================================
		protected void MakeRequest(IStoreRequest request){
			Debug.Log ("MakeRequest BEGIN!");
			_requestQueue.Enqueue (request);
			// If a request is running this one waits, and OnRequestComplete will start it.
			if (_currentRequest == null) {
				ExecutePendingRequest ();
			}
		}

		protected void ExecutePendingRequest(){
			Debug.Log ("EXECUTING PENDING REQUESTS");
			// An empty queue leaves _currentRequest null, so the next MakeRequest runs
			// immediately.
			if (_requestQueue.Count == 0) {
				return;
			}
			_currentRequest = _requestQueue.Dequeue();
			_currentRequest.Execute ();
		}

		protected void OnRequestComplete(){
			// Must only be called while a request is active; with _currentRequest null this throws
			// NullReferenceException.
			_currentRequest.Destroy ();
			_currentRequest = null;
			ExecutePendingRequest ();
		}

		protected void ClearQueue(){
			// Only pending requests are dropped; the active one must still be completed.
			_requestQueue.Clear ();
		}

		// Additional Methods ======================================
		
		/// <summary>
		/// Mark as "revenue cheater". If marked, you won't be able
		/// to receive INTERSTITAL and OFFERWALL ADS  from "AdManager"
		/// </summary>
		public void MarkAsRevenueCheater(){
			// Stored under the key IsRevenueCheater reads; nothing in this class clears it.
			GameServices.DB.SetBool("revenuecheater", true);
		}

		/// <summary>
		/// Determines whether this player is revenue cheater
		/// </summary>
		/// <returns><c>true</c> if this instance is revenue cheater; otherwise, <c>false</c>.</returns>
		public bool IsRevenueCheater(){
			return GameServices.DB.GetBool("revenuecheater", false);
		}

		/// <summary>
		/// Determines whether starterpack is offered
		/// </summary>
		/// <returns><c>true</c> if this instance is starter pack offered; otherwise, <c>false</c>.</returns>
		public bool IsStarterPackOffered(){
			return GameServices.DB.GetBool("starterpackoffered", false);
		}

		/// <summary>
		/// Sets the starter pack offered.
		/// </summary>
		/// <param name="enabled">If set to <c>true</c> enabled.</param>
		public void SetStarterPackOffered(bool enabled){
			GameServices.DB.SetBool("starterpackoffered", enabled);
		}

		/// <summary>
		/// Determines whether this instance can offer starterpack.
		/// </summary>
		/// <returns><c>true</c> if this instance can offer starter pack; otherwise, <c>false</c>.</returns>
		public bool CanOfferStarterPack(){
			// Defaults to true so a new player can be offered the pack; OfferStarterPack sets it
			// false.
			return GameServices.DB.GetBool("canofferstarterpack", true);
		}

		/// <summary>
		/// Marks the starter pack as offered
		/// </summary>
		public void OfferStarterPack(){
			// The offer is closed for the future, flagged as offered, and its start time recorded
			// for GetStarterPackTimeStamp.
			GameServices.DB.SetBool("canofferstarterpack", false);
			this.SetStarterPackOffered(true);
			long startTime = Util.GetTime();
			GameServices.DB.SetLong("starterpacktimestamp", startTime);
		}

		/// <summary>
		/// Manual set value for starterpack offer.
		/// </summary>
		/// <param name="enabled">If set to <c>true</c> enabled.</param>
		public void SetCanOfferStarterPack(bool enabled){
			GameServices.DB.SetBool("canofferstarterpack", enabled);
		}

		/// <summary>
		/// Gets the start up time.<br/>
		/// You can use this timestamp to track whether +24 hours (starter pack is ended)<br/>
		/// </summary>
		/// <returns>Seconds.</returns>
		public long GetStarterPackTimeStamp(){
			// 0 when no offer has been recorded yet.
			return (long)(GameServices.DB.GetLong("starterpacktimestamp", 0));
		}

		
        public string GetStoreErrorString(StoreError error){
            switch(error){
                case StoreError.PRODUCTS_NOT_FETCHED:
                    return "Product couldn't fetch";
                case StoreError.PRODUCT_NOT_AVAILABLE:
                    return "Product is not available";
                case StoreError.PURCHASE_CANCELLED:
                    return "Cancelled";
                case StoreError.ALREADY_OWNED:
                    return "Already owned product";
                case StoreError.STORE_ERROR:
                    return "Store error";
            }
            // Reached for any StoreError value not listed above.
            return "Unknown error";
        }
	}
}
