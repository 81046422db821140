/*
 * Store manager that never contacts a store. It always reports that purchases are possible,
 * reports fetch and restore as successful at once, and completes purchases synchronously from the
 * local store.json item data.
 */
using UnityEngine;
using System;

namespace BrataRen.Framework.Services.Store{

	class MockStoreManager : StoreManager {
        public override event OnPurchaseProductHandler OnPurchaseProduct;

        public override bool canMakePurchase{
            get {return true;}
        }

        public override void FetchStoreItem(Action<bool> callback, Action<string> restoreItemCB){
            if (callback != null) callback(true);
        }
        public override void RestorePurchases(Action<bool, StoreItemData[]> callback){
            if (callback!= null) callback(true, null);
        }

        public override void PurchaseStoreItemWithID(string productID, Func<StoreItemData, bool> confirmCallback, Action<StoreError> failureCallback, Action<StoreItemData, string> onFinishedPurchase)              
        {
            StoreItemData product = GetStoreItemWithID(productID);
            Debug.Log("MOCK PurchaseItem with id (" + productID + ") with price (" + product.priceText + ")");
        
            // The confirm result decides whether onFinishedPurchase runs. The product id is passed
            // where the Android adapter passes the order id.
            if(confirmCallback(product))
                onFinishedPurchase(product, product.id);
        }
	}
}
