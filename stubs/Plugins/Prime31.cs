// Stands in for Prime31's in-app billing (IAP combo, Google IAB): there is no store, so billing is unsupported,
// no products are listed and every purchase fails; only a test's own call may make a purchase succeed.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    public class IAPProduct
    {
        public string productId;
        public string title;
        public string price;
    }

    public static class IAP
    {
        static readonly HashSet<string> testPurchases = new HashSet<string>();

        // For tests only: the next purchase of productId succeeds.
        public static void SetTestPurchase(string productId) { testPurchases.Add(productId); }

        public static void init(string androidPublicKey)
        {
            GoogleIABManager.RaiseBillingNotSupported("Billing is not available on this device");
        }

        public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
        {
            if (completionHandler != null) completionHandler(new List<IAPProduct>());
        }

        public static void purchaseConsumableProduct(string productId, Action<bool, string> completionHandler) { Purchase(productId, completionHandler); }

        public static void purchaseNonconsumableProduct(string productId, Action<bool, string> completionHandler) { Purchase(productId, completionHandler); }

        static void Purchase(string productId, Action<bool, string> completionHandler)
        {
            bool paid = productId != null && testPurchases.Remove(productId);
            if (completionHandler != null) completionHandler(paid, paid ? null : "Purchase of " + productId + " failed: billing is not available");
        }
    }
}

public static class GoogleIAB
{
    public static bool serviceBound { get; private set; } = true;

    public static void unbindService() { serviceBound = false; }
}

public class GoogleIABManager : MonoBehaviour
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;

    internal static void RaiseBillingNotSupported(string error)
    {
        if (billingNotSupportedEvent != null) billingNotSupportedEvent(error);
    }
}
