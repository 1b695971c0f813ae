// Plain stand-in for the Google Play billing plugin. It answers unpaid: a purchase fails as left by
// the buyer unless a test's own call sets Paid, and the store lists no product until a test adds one.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prime31
{
    public class GooglePurchase
    {
        public string productId;
        public string orderId;
    }

    public class GoogleSkuInfo
    {
        public string productId;
        public string price;
        public string priceCurrencyCode;
        public long priceAmountMicros;
    }

    public static class GoogleIABManager
    {
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static event Action<string> queryInventoryFailedEvent;
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        public static event Action<string, int> purchaseFailedEvent;

        internal static void OnBillingSupported()
        {
            billingSupportedEvent?.Invoke();
        }

        internal static void OnQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> products)
        {
            queryInventorySucceededEvent?.Invoke(purchases, products);
        }

        internal static void OnQueryInventoryFailed(string error)
        {
            queryInventoryFailedEvent?.Invoke(error);
        }

        internal static void OnPurchaseSucceeded(GooglePurchase purchase)
        {
            purchaseSucceededEvent?.Invoke(purchase);
        }

        internal static void OnPurchaseFailed(string error, int errorCode)
        {
            purchaseFailedEvent?.Invoke(error, errorCode);
        }
    }

    public static class GoogleIAB
    {
        private const int UserCanceled = 1;
        private const int BillingUnavailable = 3;

        /// <summary>
        /// Set by a test's own call only: purchases are then paid and recorded.
        /// </summary>
        public static bool Paid;

        /// <summary>
        /// The products the store lists with their prices; a test's own call adds them.
        /// </summary>
        public static List<GoogleSkuInfo> Listing = new List<GoogleSkuInfo>();

        private static List<GooglePurchase> _purchases = new List<GooglePurchase>();
        private static bool _isBound;

        public static void enableLogging(bool shouldEnable)
        {
        }

        public static void setAutoVerifySignatures(bool shouldVerify)
        {
        }

        public static void init(string publicKey)
        {
            _isBound = true;
            GoogleIABManager.OnBillingSupported();
        }

        /// <summary>
        /// Until the next init, queries and purchases fail as billing unavailable.
        /// </summary>
        public static void unbindService()
        {
            _isBound = false;
        }

        public static void queryInventory(string[] skus)
        {
            if (!_isBound)
            {
                GoogleIABManager.OnQueryInventoryFailed("Billing service unavailable");
                return;
            }
            GoogleIABManager.OnQueryInventorySucceeded(_purchases.ToList(), Listing.Where(p => skus.Contains(p.productId)).ToList());
        }

        public static void purchaseProduct(string sku)
        {
            if (!_isBound)
            {
                GoogleIABManager.OnPurchaseFailed("Billing service unavailable", BillingUnavailable);
            }
            else if (!Paid)
            {
                GoogleIABManager.OnPurchaseFailed("User canceled", UserCanceled);
            }
            else
            {
                var purchase = new GooglePurchase { productId = sku, orderId = Guid.NewGuid().ToString() };
                _purchases.Add(purchase);
                GoogleIABManager.OnPurchaseSucceeded(purchase);
            }
        }
    }
}
