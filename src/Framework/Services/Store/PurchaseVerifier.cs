/*
 * Sends a completed Google purchase for server-side verification together with an encoded revenue
 * analytics event. It builds a receipt dictionary from app, user and purchase fields, plus a
 * second dictionary of price and transaction data for the analytics service's server revenue
 * event. That event is serialised to JSON, Base64-encoded and handed with the receipt to a
 * verifier from VerifierFactory, whose callback passes the result to onComplete. The item must
 * already hold purchaseData and storeData, since both are read without null checks.
 */
namespace BrataRen.Framework.Services.Store {

	using System.Collections.Generic;
    using UnityEngine;

	using BrataRen.Framework.Logger;
	using BrataRen.Framework.Services.UserService;
	using BrataRen.Framework.Context;
	using BrataRen.Framework.Services.Analytics;
	using BrataRen.Framework.Services.StoreSystem;
	using BrataRen.Framework.CoroutineController;
	using BrataRen.Framework.Services.Verification;
	using Newtonsoft.Json;
	using System.Text;

	public class PurchaseVerifier {
		public PurchaseVerifier(){}

		public void VerifyPurchase(StoreItemData storeItem, string transactionId, System.Action<bool> onComplete)
		{
			GGLogger.GetLogWriter ("Global").Info ("Attempting verification");
			var newVerifier = VerifierFactory.create ("ios", new CoroutineContollerImpl ());
			// Without a verifier the method returns without calling onComplete, so a caller
			// waiting on it gets no answer.
			if (newVerifier == null) {
				return;
			}

            string gameID = (string)Context.Context.GetInstance().GetData(AnalyticsServiceConstants.CONTEXT_NAME, AnalyticsServiceConstants.APPLICATION_ID);
            string receiptStr = null;

            // The Google purchase token is sent as the receipt.
            receiptStr = storeItem.purchaseData.purchaseToken;

            Debug.Log("Base64 receipt: " + receiptStr);
            string userId = ServiceLocator.Instance.GetService<IUserService>().GetUserID();
            Dictionary<string, string> verificationData = new Dictionary<string, string> () {
				{"appId", gameID},
                {"bundleId", Application.identifier},
                {"appVersion", Application.version},
                {"userId", userId},
                {"productId", storeItem.id},
                {"receipt", receiptStr},
                {"signature", storeItem.purchaseData.signature},
            };

            Dictionary<string, string> additionalData = new Dictionary<string, string>()
            {
                {"sku", storeItem.storeData.productId},
                {"local_amount", storeItem.storeData.price},
                {"local_currency", storeItem.storeData.priceCurrencyCode},
                {"transactionID", transactionId},
                {"receipt", receiptStr},
                {"signature", storeItem.purchaseData.signature},
            };
            string analyticsStr = null;
            var analyticsEvent = GameServices.Analytics.CreateServerRevenueEvent(
                "GramAnalytics",
                storeItem.tierPrice, additionalData
            ) as BrataRen.Framework.Services.Analytics.Event;

            analyticsStr = JsonConvert.SerializeObject(analyticsEvent);

            // The UTF-8 bytes of the event JSON, Base64-encoded, go to Verify as its third
            // argument.
            string verificationStr = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(analyticsStr));
            var newReceipt = newVerifier.createReceiptFromDictionary (verificationData);
            GGLogger.GetLogWriter ("Global").Info ("Begin verification at url: " + newVerifier.GetApiUrl ());

            GGLogger.GetLogWriter ("Global").Info ("Verification Data:");
            foreach (KeyValuePair<string, string> pair in verificationData)
            {
                GGLogger.GetLogWriter ("Global").Info (string.Format ("Key: {0} Value: {1}", pair.Key, pair.Value));
            }
			newVerifier.Verify (newReceipt, (isVerified, error) => {
				if (isVerified) {
					GGLogger.GetLogWriter ("Global").Info ("Verification successfull.");
					Debug.Log ("Verification successfull");
				} else {
					GGLogger.GetLogWriter ("Global").Info (error.type + " " + error.message);
				}
				// Called on both outcomes with the verifier's result.
				if (onComplete != null) {
					onComplete (isVerified);
				}
			}, verificationStr);
		}
	}
}
