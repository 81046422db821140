// Stand-in for Prime31's Google Play billing plug-in (not the real one). Billing is supported; a
// query answers the SKUs asked for that catalogue.json lists, and the purchases owned. A purchase
// answers unpaid (the user did not pay) unless a test's own call has set it to accept payment.
// Each answer comes on a later frame, as the store's own dialog would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Prime31
{
    public class GoogleSkuInfo
    {
        public string productId;
        public string price;
        public string priceCurrencyCode;
    }

    public class GooglePurchase
    {
        public enum GooglePurchaseState
        {
            Purchased
        }

        public string productId;
        public string orderId;
        public string purchaseToken;
        public string signature;
        public GooglePurchaseState purchaseState;
    }

    public static class GoogleIAB
    {
        // Google Play billing response codes
        private const int USER_CANCELED = 1;
        private const int ITEM_UNAVAILABLE = 4;
        private const int ITEM_ALREADY_OWNED = 7;

        private static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
        private static bool paymentAccepted;

        /// <summary>Only a test's own call sets this (and forgets what was owned); nothing else does.</summary>
        internal static void AcceptPaymentInTest(bool accept)
        {
            paymentAccepted = accept;
            owned.Clear();
        }

        public static void init(string publicKey)
        {
            // The key is unused here and billing is always reported as supported; the real plug-in
            // binds to the device's Play billing service and sends billingNotSupportedEvent when
            // that is not available.
            GoogleIABManager.Later(() => GoogleIABManager.billingSupportedEvent?.Invoke());
        }

        public static void queryInventory(string[] skus)
        {
            List<GoogleSkuInfo> found = Catalogue().Where(sku => skus.Contains(sku.productId)).ToList();
            List<GooglePurchase> purchases = owned.ToList();
            GoogleIABManager.Later(() => GoogleIABManager.queryInventorySucceededEvent?.Invoke(purchases, found));
        }

        public static void purchaseProduct(string sku)
        {
            if (!paymentAccepted)
            {
                Fail("User did not pay", USER_CANCELED);
            }
            else if (owned.Any(p => p.productId == sku))
            {
                Fail("Item already owned", ITEM_ALREADY_OWNED);
            }
            else if (!Catalogue().Any(s => s.productId == sku))
            {
                Fail("Item unavailable", ITEM_UNAVAILABLE);
            }
            else
            {
                // The signature is left empty here, whereas Google Play signs each real purchase,
                // so signature checks cannot pass on these purchases.
                var purchase = new GooglePurchase
                {
                    productId = sku,
                    orderId = "GPA." + Guid.NewGuid().ToString("N"),
                    purchaseToken = Guid.NewGuid().ToString("N"),
                    signature = "",
                    purchaseState = GooglePurchase.GooglePurchaseState.Purchased
                };
                owned.Add(purchase);
                GoogleIABManager.Later(() => GoogleIABManager.purchaseSucceededEvent?.Invoke(purchase));
            }
        }

        public static void consumeProduct(string sku)
        {
            GooglePurchase purchase = owned.FirstOrDefault(p => p.productId == sku);
            if (purchase == null)
            {
                GoogleIABManager.Later(() => GoogleIABManager.consumePurchaseFailedEvent?.Invoke("Item not owned"));
                return;
            }
            owned.Remove(purchase);
            GoogleIABManager.Later(() => GoogleIABManager.consumePurchaseSucceededEvent?.Invoke(purchase));
        }

        /// <summary>
        /// Does nothing in this stub; the real call unbinds the plug-in from the billing service.
        /// </summary>
        public static void unbindService() { }

        private static void Fail(string error, int response)
        {
            GoogleIABManager.Later(() => GoogleIABManager.purchaseFailedEvent?.Invoke(error, response));
        }

        private static List<GoogleSkuInfo> Catalogue()
        {
            string file = Path.Combine(AppContext.BaseDirectory, "stubs", "Prime31", "catalogue.json");
            return JsonConvert.DeserializeObject<List<GoogleSkuInfo>>(File.ReadAllText(file));
        }
    }

    /// <summary>Receives the store's answers and hands each on, on a later frame.</summary>
    public class GoogleIABManager : MonoBehaviour
    {
        public static Action billingSupportedEvent;
        public static Action<string> billingNotSupportedEvent;
        public static Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static Action<string> queryInventoryFailedEvent;
        public static Action<GooglePurchase> purchaseSucceededEvent;
        public static Action<string, int> purchaseFailedEvent;
        public static Action<GooglePurchase> consumePurchaseSucceededEvent;
        public static Action<string> consumePurchaseFailedEvent;

        private static GoogleIABManager instance;
        private static readonly List<KeyValuePair<int, Action>> answers = new List<KeyValuePair<int, Action>>();

        internal static void Later(Action answer)
        {
            if (instance == null)
            {
                answers.Clear();
                instance = new GameObject("GoogleIABManager").AddComponent<GoogleIABManager>();
            }
            answers.Add(new KeyValuePair<int, Action>(Engine.frameCount, answer));
        }

        private void Update()
        {
            while (answers.Count > 0 && answers[0].Key < Engine.frameCount)
            {
                Action answer = answers[0].Value;
                answers.RemoveAt(0);
                answer();
            }
        }
    }
}
