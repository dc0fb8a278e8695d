// Stand-in for the Prime31 Google in-app billing plug-in. It answers as a store where this user has
// bought nothing: billing is supported, the inventory lists the queried products with the catalogue's
// prices and no purchases, and a purchase fails as cancelled by the user. Only a test's own call may
// give it purchases (OwnedForTest, NextPurchaseForTest).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prime31
{
    public enum GooglePurchaseState { Purchased, Canceled, Refunded }

    public class GooglePurchase
    {
        public string packageName;
        public string orderId;
        public string productId;
        public string developerPayload;
        public string type;
        public long purchaseTime;
        public GooglePurchaseState purchaseState;
        public string purchaseToken;
        public string signature;
        public string originalJson;
    }

    public class GoogleSkuInfo
    {
        public string title;
        public string price;
        public string type;
        public string description;
        public string productId;
        public string priceCurrencyCode;
    }

    public static class GoogleIABManager
    {
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        public static event Action<string, int> purchaseFailedEvent;
        public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        internal static void BillingSupported() { billingSupportedEvent?.Invoke(); }
        internal static void InventoryQueried(List<GooglePurchase> p, List<GoogleSkuInfo> s) { queryInventorySucceededEvent?.Invoke(p, s); }
        internal static void PurchaseSucceeded(GooglePurchase p)
        {
            purchaseCompleteAwaitingVerificationEvent?.Invoke(p.originalJson, p.signature);
            purchaseSucceededEvent?.Invoke(p);
        }
        internal static void PurchaseFailed(string error, int response) { purchaseFailedEvent?.Invoke(error, response); }
    }

    public static class GoogleIAB
    {
        /// <summary>The store's price list: product id -> (title, price text, currency code).</summary>
        public static readonly Dictionary<string, (string title, string price, string currency)> Catalogue =
            new Dictionary<string, (string, string, string)>();

        /// <summary>Purchases the inventory reports; empty unless a test adds some.</summary>
        public static readonly List<GooglePurchase> OwnedForTest = new List<GooglePurchase>();

        /// <summary>When a test sets it, the next purchase completes with it; otherwise it is cancelled.</summary>
        public static GooglePurchase NextPurchaseForTest;

        /// <summary>What the scripts asked of the store, for the Player's log and tests.</summary>
        public static readonly List<string> Calls = new List<string>();

        public static void init(string publicKey)
        {
            Calls.Add("init");
            GoogleIABManager.BillingSupported();
        }

        public static void queryInventory(string[] skus)
        {
            Calls.Add("queryInventory " + string.Join(",", skus));
            var infos = skus.Select(sku =>
            {
                (string title, string price, string currency) entry;
                if (!Catalogue.TryGetValue(sku, out entry)) entry = (sku, "$0.99", "USD");
                return new GoogleSkuInfo { productId = sku, title = entry.title, description = entry.title, price = entry.price, priceCurrencyCode = entry.currency, type = "inapp" };
            }).ToList();
            GoogleIABManager.InventoryQueried(new List<GooglePurchase>(OwnedForTest), infos);
        }

        public static void purchaseProduct(string sku, string developerPayload)
        {
            Calls.Add("purchaseProduct " + sku);
            var purchase = NextPurchaseForTest;
            NextPurchaseForTest = null;
            if (purchase == null) GoogleIABManager.PurchaseFailed("User canceled.", 1);
            else GoogleIABManager.PurchaseSucceeded(purchase);
        }
    }
}
