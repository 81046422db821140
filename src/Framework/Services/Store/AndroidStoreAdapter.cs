/*
 * Connects StoreManager to Google Play billing through the Prime31 GoogleIAB plugin. Every store
 * operation is wrapped in a request object and run through the base class queue one at a time, and
 * each callback path must call OnRequestComplete so the next queued request starts. Start
 * initialises billing and, when it is supported, queries the inventory. The query fills store data
 * into the items loaded from store.json and finishes purchases Google still reports as owned.
 * Purchases of non-IAP items end with a Consume request that runs directly, outside the queue,
 * while the Purchase request still holds the queue.
 */
using System.Collections.Generic;
using UnityEngine;
using Prime31;
using System;

using BrataRen.Framework.Services.StoreSystem;

namespace BrataRen.Framework.Services.Store{

	/// <summary>
	/// Adapter class for Android Google IAB store. Extends abstract StoreManager. 
	/// Provides abstract methods implementation to use Google IAB store kit.
	/// </summary>
	public class AndroidStoreAdapter : StoreManager {
		// ##### Store Keys #################################################################################
		public string GOOGLE_STOREKEY = "GOOGLE_PLAY_LICENSE_KEY";

        public override event OnPurchaseProductHandler OnPurchaseProduct;


        // #################################################################################################
	
		/// <summary>
		/// MonoBehaviour start. Will init storeConnection and fetch store items.
		/// </summary>
		public override void Start() {
			Debug.Log ("Will make init request");
			// The Init callback completes its own request before queueing the fetch, so the queue
			// is free and the fetch runs immediately.
			MakeRequest (new Init (GOOGLE_STOREKEY, (bool isBillingSupported) => {
				Debug.Log ("Init completed. Is billing supported: " + isBillingSupported);
				this.canMakePurchase = isBillingSupported;
				OnRequestComplete();
				if (this.canMakePurchase) {
					Debug.Log ("Will fetch products");
					// Null callbacks: this startup fetch only writes store data into storeItems
					// and notifies nobody.
					FetchStoreItem (null, null);
				}
			}));
		}
			
		/// <summary>
		/// MonoBehaviour destroy. Unbind Google IAB service
		/// </summary>
		public override void Destroy() {
			// Releases the billing connection; queued requests are not cleared here.
			GoogleIAB.unbindService ();
		}

		/// <summary>
		/// Accessor method to make a purchase request.&&Will make purchase request with the item you want to purchase,<br/>
		/// then will start the corresponding callbacks for success and fail<br/>
		/// </summary>
		/// <param name="productID">Product I.d.</param>
		/// <param name="confirmCallback">Successful purchase callback. Return parameter for is purchase item verified</param>
		/// <param name="failureCallback">Fail purchase callback.</param>
		public override void PurchaseStoreItemWithID(string productID, Func<StoreItemData, bool> confirmCallback, Action<StoreError> failureCallback, Action<StoreItemData, string> onFinishedPurchase){
			// didFetchProducts only checks that store.json was loaded in Awake, not that the
			// inventory query finished.
			if (!this.didFetchProducts) {
				Debug.Log ("@@@ Cannot make purchase before fetching");
				if (failureCallback != null) failureCallback (StoreError.PRODUCTS_NOT_FETCHED);
				return;
			}
			// GetStoreItemWithID returns null for an id missing from store.json.
			StoreItemData product = this.GetStoreItemWithID (productID);
			Purchase request = new Purchase (product, (GooglePurchase purchase) => {
				Debug.Log ("@@@ Purchase success");
				Debug.Log("@@@ Finishing transaction");
				// For isIAP items FinishTransaction answers at once. For other items it waits for
				// a Consume request, so OnRequestComplete below runs only after consumption ends.
				this.FinishTransaction(product, purchase, (bool success, bool isConsumable)=>{
					if (success) {
						Debug.Log("@@@ Transaction success");
						// Stored so later steps can read the purchase token, signature and order
						// id; PurchaseVerifier reads the first two.
						product.purchaseData = purchase;
						// The bool returned by confirmCallback is not used on this path.
						confirmCallback(product);
                        if (onFinishedPurchase != null) onFinishedPurchase(product, product.purchaseData.orderId);
					} else {
						Debug.Log("@@@ Transaction fail");
						if (failureCallback!= null) failureCallback(StoreError.STORE_ERROR);
					}
					// Releases the Purchase request's queue slot in both outcomes.
					OnRequestComplete();
				});
			}, 
			(StoreError error) => {
				// A consumable that the store still reports as owned cannot be bought again until
				// it is consumed, so it is consumed and granted through confirmCallback instead of
				// failing. On this path purchaseData is not set and onFinishedPurchase is not
				// called.
				if (error == StoreError.ALREADY_OWNED && !product.isIAP){
					Debug.Log("@@@ Consumable product is already owned. Trying to consume it");
					FinishTransaction(product, null, (bool success, bool isConsumable)=>{
						if (success) {
							Debug.Log("@@@ Transaction success");
							confirmCallback(product);
						} else {
							Debug.Log("@@@ Transaction fail");
							if (failureCallback!= null) failureCallback(StoreError.STORE_ERROR);
						}
						OnRequestComplete();
					});
					return;
				}
				if (error == StoreError.ALREADY_OWNED){
					Debug.Log("@@@ Already own product with id: " + product.id);
				}
				
				Debug.Log("@@@ Purchase failure");
				// All other errors, including ALREADY_OWNED for isIAP items, go straight to
				// failureCallback and free the queue.
				if (failureCallback!= null) failureCallback(error);
				OnRequestComplete();
			});
			Debug.Log ("@@@ Making the purchase: " + productID);

			// Runs now if no other request is active, otherwise after the ones ahead of it.
			this.MakeRequest (request);
		}

		/// <summary>
		/// Accessor method to fetch all products from the store and to populate them.
		/// </summary>
		/// <param name="callback">Completion callback with a parameter for success or fail.</param>
		public override void FetchStoreItem(Action<bool> callback, Action<string> restoreItemCb){
			Debug.Log("@@@ ATTEMPTING STORE FETCH");

			// Make request and trigger callbacks
			Action<GoogleSkuInfo[]> completionHandler = (GoogleSkuInfo[] storeKitProducts) => {
				Debug.Log("@@@ Query successfull! " + storeKitProducts.Length);
				
				// Only SKUs whose productId matches a store.json id get store data; the others are
				// logged and ignored.
				foreach (GoogleSkuInfo storeKitProduct in storeKitProducts) {
					StoreItemData product = this.GetStoreItemWithID(storeKitProduct.productId);
					if (product != null){
						product.PopulateFromStore(storeKitProduct);
						Debug.Log("@@@ Fetched product with id: " + product.id);
					} else {
						Debug.Log("@@@ Product with id " + storeKitProduct.productId + " was not found in game");
					}
				}
				// The queue is released before the caller's callback, so a request made from that
				// callback can start at once.
				OnRequestComplete();
				if (callback != null) {
					callback(true);
				}
			};
			// Receives the already-purchased products QueryInventory found; QueryInventory calls
			// it before completionHandler.
			Action<GooglePurchase[]> restoreHandler = (GooglePurchase[] purchases) =>{
				foreach (GooglePurchase purchase in purchases){
					Debug.Log("Restored product: " + purchase.productId);
					if (GetStoreItemWithID(purchase.productId) == null){
						return;
					}
					StoreItemData restoredProduct = GetStoreItemWithID(purchase.productId);
					// FinishTransaction's second flag is true only for isIAP products, which skip
					// consumption, so TrackPurchase runs only for those. Other restored items are
					// consumed and reported without tracking.
					FinishTransaction(restoredProduct, purchase, (bool success, bool isConsumable)=>{
						if (success && isConsumable){
							Debug.Log("Restored product is consumable. Consume & track purchase");
							TrackPurchase(restoredProduct, purchase);
						}
						if (success){
							Debug.Log("Product restored successfully");
							Debug.Log("Adding restored item: " + restoredProduct.id);
							if (restoreItemCb != null){
								Debug.Log("Calling restore callback: " + restoredProduct.id);
								restoreItemCb(restoredProduct.id);
							}
						}
					});
				}
			};
			// ClearQueue drops every pending request, so their callbacks never run.
			// OnRequestComplete then releases the failed query itself.
			Action failureHandler = () =>{
				ClearQueue();
				OnRequestComplete();
				Debug.Log("Fail to fetch products");
				if (callback!= null) {
					callback(false);
				}
			};
			Debug.Log ("Making new fetch product request");
			// Initialize products
			string[] storeProductIDs = new string[this.storeItems.Count];
			for (int k = 0; k < storeProductIDs.Length; k++){
				storeProductIDs[k] = this.storeItems[k].id;
			}
			
			this.MakeRequest(new QueryInventory(storeProductIDs, completionHandler, restoreHandler, failureHandler));
		}

		/// <summary>
		/// Restore purchases is not available on Android; only logs a warning.
		/// </summary>
		public override void RestorePurchases(Action<bool, StoreItemData[]> callback){
			// The callback is never invoked.
			Debug.LogWarning ("[AndroidStoreAdapter] Warning: Restore purchases not available/necessary on Android. Ignoring.");
		}

		/// <summary>
		/// Finishes a purchase transaction on Google Play store.
		/// if the item is non-consumable, directly returns the callback
		/// if the product is consumable, sends a consume request, after a successfull consume request,
		/// triggers callback
		/// </summary>
		/// <param name="product">Product.</param>
		/// <param name="transaction">Transaction.</param>
		/// <param name="callback">Callback.</param>
		private void FinishTransaction(StoreItemData product, GooglePurchase transaction, Action<bool, bool> callback){
			// isIAP items are one-time products and are not consumed.
			if (product.isIAP) {
				Debug.Log("Item is non-consumable");
				if (callback != null) callback(true, true);
			} else {
				// Executed directly rather than queued. On the purchase path the Purchase request
				// frees the queue only inside this callback, so a queued Consume would never
				// start. The transaction argument is unused; the consume is keyed by product id
				// alone.
				IStoreRequest consumeRequest = new Consume (product.id, (bool success) => {
					Debug.Log("Consume is finished");
					if (callback != null) callback(success, false);
				});
				consumeRequest.Execute ();
			}
		}

		/// <summary>
		/// Track the specified purchase. Can be overriden by user implementations
		/// </summary>
		/// <param name="product">Product.</param>
		/// <param name="transaction">Transaction.</param>
		protected virtual void TrackPurchase(StoreItemData product, GooglePurchase transaction){
			// If special recording/tracking other than store needed
		}
	}

	/// <summary>
	/// Consumes one product through GoogleIAB. Execute subscribes to the plugin's static consume
	/// events, and whichever success or failure event fires next invokes the callback once and
	/// unsubscribes, without matching the product id.
	/// </summary>
	class Consume : IStoreRequest {
		Action<bool> callback;
		string productID;
		public Consume(string productID, Action<bool> consumeCallback){
			this.productID = productID;
			this.callback = consumeCallback;
		}
		public void Execute(){
			GoogleIABManager.consumePurchaseSucceededEvent += onConsume;
			GoogleIABManager.consumePurchaseFailedEvent += onConsumeFailed;
			GoogleIAB.consumeProduct (productID);
		}
		public void Destroy(){
			GoogleIABManager.consumePurchaseSucceededEvent -= onConsume;
			GoogleIABManager.consumePurchaseFailedEvent -= onConsumeFailed;
		}
		void onConsume(GooglePurchase purchase){
			callback (true);
			Destroy ();
		}
		void onConsumeFailed(string error){
			Debug.Log ("Consume Request: Failed with error: " + error);
			callback (false);
			Destroy ();
		}
	}

	// # 1- QUERY INVENTORY REQUEST ##################################################################
	class QueryInventory: IStoreRequest{
		public System.Action failureCallback;
		public System.Action<GoogleSkuInfo[]> completionCallback;
		public System.Action<GooglePurchase[]> restoreCallback;
		string[] _productIDs;

		// Constructor
		public QueryInventory(string[] productIDs, System.Action<GoogleSkuInfo[]> completionCallback,
		                      System.Action<GooglePurchase[]> restoreCallback, System.Action failureCallback){
			this.completionCallback = completionCallback;
			this.failureCallback = failureCallback;
			this.restoreCallback = restoreCallback;
			_productIDs = productIDs;
		}
		
		/// <summary>
		/// Destroy removes these handlers. StoreManager.OnRequestComplete calls it, and the
		/// adapter's handlers call that on success and on failure.
		/// </summary>
		public void Execute(){
			GoogleIABManager.queryInventorySucceededEvent += OnQuerySuccess;
			GoogleIABManager.queryInventoryFailedEvent += OnQueryFail;
			GoogleIAB.queryInventory(_productIDs);
		}
		public void Destroy(){
			GoogleIABManager.queryInventorySucceededEvent -= OnQuerySuccess;
			GoogleIABManager.queryInventoryFailedEvent -= OnQueryFail;
		}
		/// <summary>
		/// Keeps purchases in the Purchased state whose product was returned in skus. For example,
		/// purchases [a Purchased, b Pending] with skus [a, c] give [a], and a SKU listed twice
		/// would add its purchase twice. The restore callback fires only when something is kept.
		/// </summary>
		void OnQuerySuccess(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus){
			Debug.Log ("@@@ On query success");
			List<GooglePurchase> purchasedList = new List<GooglePurchase>();
			foreach (GooglePurchase purchase in purchases){
				if (purchase.purchaseState == GooglePurchase.GooglePurchaseState.Purchased){
					foreach (GoogleSkuInfo sku in skus){
						if (purchase.productId == sku.productId){
							purchasedList.Add(purchase);
						}
					}
				}
			}
			
			if (purchasedList.Count > 0 && restoreCallback != null){
				restoreCallback(purchasedList.ToArray());
			}
			if (completionCallback != null){
				completionCallback(skus.ToArray());
			}
		}
		/// <summary>
		/// Only failureCallback runs; the error text is logged, not passed on.
		/// </summary>
		void OnQueryFail(string error){
			Debug.Log ("Query Inventory Request : Store query failed with error: " + error);
			if (failureCallback != null){
				failureCallback();
			}
		}
	}
}
