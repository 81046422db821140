/*
 * Each request wraps one call to the Prime31 billing plug-in. Execute subscribes to the plug-in's
 * static events and then makes the call, and the answer arrives through those handlers and is
 * passed to the caller's callbacks. Destroy must be called to unsubscribe, or later answers still
 * reach this request.
 */
using System;
using UnityEngine;
using Prime31;

namespace BrataRen.Framework.Services.Store {

	// # 0- INIT REQUEST ###############################################################################
	class Init : IStoreRequest {
		Action<bool> callback;
		string key;
		public Init(string key, Action<bool> initCallback){
			this.key = key;
			this.callback = initCallback;
		}
		public void Execute(){
			// The subscriptions are made before GoogleIAB.init, so an answer that comes at once is
			// not missed.
			GoogleIABManager.billingSupportedEvent += onBillingSupported;
			GoogleIABManager.billingNotSupportedEvent += onBillingNotSupported;
			GoogleIAB.init (key);
		}
		public void Destroy(){
			GoogleIABManager.billingSupportedEvent -= onBillingSupported;
			GoogleIABManager.billingNotSupportedEvent -= onBillingNotSupported;
		}
		void onBillingSupported(){
			callback (true);
		}
		void onBillingNotSupported(string error){
			Debug.Log ("Init Request: Billing not supported: " + error);
			callback (false);
		}
	}

	// # 2- PURCHASE REQUEST ###########################################################################
	class Purchase : IStoreRequest {
		// Google Play billing response codes
		const int USER_CANCELED = 1;
		const int ITEM_UNAVAILABLE = 4;
		const int ITEM_ALREADY_OWNED = 7;

		Action<GooglePurchase> successCallback;
		Action<StoreError> failureCallback;
		StoreItemData product;
		public Purchase(StoreItemData product, Action<GooglePurchase> successCallback, Action<StoreError> failureCallback){
			this.product = product;
			this.successCallback = successCallback;
			this.failureCallback = failureCallback;
		}
		public void Execute(){
			GoogleIABManager.purchaseSucceededEvent += onPurchase;
			GoogleIABManager.purchaseFailedEvent += onPurchaseFailed;
			GoogleIAB.purchaseProduct (product.id);
		}
		public void Destroy(){
			GoogleIABManager.purchaseSucceededEvent -= onPurchase;
			GoogleIABManager.purchaseFailedEvent -= onPurchaseFailed;
		}
		/// <summary>
		/// Every purchase event reaches successCallback, whichever product it is for.
		/// </summary>
		void onPurchase(GooglePurchase purchase){
			successCallback (purchase);
		}
		void onPurchaseFailed(string error, int response){
			Debug.Log ("Purchase Request: Failed with error: " + error);
			// Maps response codes to StoreError; for example, 7 gives ALREADY_OWNED and any
			// unlisted code gives STORE_ERROR.
			switch (response) {
			case USER_CANCELED:
				failureCallback (StoreError.PURCHASE_CANCELLED);
				break;
			case ITEM_ALREADY_OWNED:
				failureCallback (StoreError.ALREADY_OWNED);
				break;
			case ITEM_UNAVAILABLE:
				failureCallback (StoreError.PRODUCT_NOT_AVAILABLE);
				break;
			default:
				failureCallback (StoreError.STORE_ERROR);
				break;
			}
		}
	}
}
