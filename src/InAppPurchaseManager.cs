/*
 * Static wrapper over the Prime31 IAP and GoogleIAB APIs that keeps one caller callback per
 * operation kind in static fields and forwards the library's results to it. Initialize must run
 * first: it records the support and restore callbacks, hooks the Google billing supported and
 * not-supported events, and then calls IAP.init. Each request method overwrites its stored
 * callback before calling IAP, so a second request of the same kind made before the first
 * completes sends the first result to the newer callback.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Prime31;
using UnityEngine;

/// <summary>
/// Permissions:
/// 
/// USMDTL - Mod
/// CANCHT - Chat
/// LIFEPASS - All episodes
/// EP00 - Prologue
/// EP01_A - Episode 01 A
/// EP01_B - Episode 01B
/// EP02_A - Episode 02 A
/// EP02_B - Episode 02 B
/// </summary>
public static class InAppPurchaseManager
{
	/// <summary>
	/// Each field holds only the latest caller's callback; the handlers below null-check it before
	/// invoking.
	/// </summary>
	private static Action<bool, string> purchasingSupportedCallback = null;
	private static Action<List<IAPProduct>> productInformationCallback;
	private static Action<bool, string> purchaseNonconsumableCompletedCallback;
	private static Action<bool, string> purchaseConsumableCompletedCallback;
	private static Action<string, string> restorePurchasedProductCompletedCallback;
	
	public static void Initialize(Action<bool, string> purchasingSupportedCallback, Action<string, string> restorePurchasedProductCompletedCallback)
	{
		InAppPurchaseManager.purchasingSupportedCallback = purchasingSupportedCallback;
		InAppPurchaseManager.restorePurchasedProductCompletedCallback = restorePurchasedProductCompletedCallback;

		// Every Initialize call adds the two event handlers again, so repeated calls invoke the
		// support callback once per subscription.
		InitializeEventHandlers();
		
		var key = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";
		
		IAP.init(key);
	}

	// NOTE: This method is for iOS only. Google has no equivalent
	public static string CalculateApplicationUsernameHash()
	{
		var lowercaseUsername = GameCore.Instance.Username;
		if (lowercaseUsername.Length > int.MaxValue)
			return string.Empty;

		// Hashes the username's UTF-8 bytes with SHA-256 and writes the result as lowercase hex
		// with a dash every four bytes: 32 bytes give eight 8-character groups joined by seven
		// dashes, 71 characters in all.
		var data = Encoding.UTF8.GetBytes(lowercaseUsername);
		var hash = new SHA256Managed().ComputeHash(data);
		var applicationUsernameHash = string.Empty;
		
		for (var i = 0; i < hash.Length; i++)
		{
			// The i != 0 test keeps the string from starting with a dash.
			if (i != 0 && i % 4 == 0)
			{
				applicationUsernameHash += "-";
			}
			applicationUsernameHash += string.Format("{0:x2}", hash[i]);
		}
		
		return applicationUsernameHash;
	}
	
	public static void RequestProductInformation(Action<List<IAPProduct>> productInformationCallback)
	{
		InAppPurchaseManager.productInformationCallback = productInformationCallback;
		var productCodes = Product.GetAllReleasedInAppProductCodes();
		// The same code list is passed for both product-id arguments.
		IAP.requestProductData(productCodes, productCodes, ProductListReceivedCallbackHandler);
	}

	public static void PurchaseNonconsumableProduct(string productId, Action<bool, string> purchaseNonconsumableCompletedCallback)
	{
		InAppPurchaseManager.purchaseNonconsumableCompletedCallback = purchaseNonconsumableCompletedCallback;
		IAP.purchaseNonconsumableProduct(productId, PurchaseNonconsumableCompletedCallbackHandler);
	}

	public static void PurchaseConsumableProduct(string productId, Action<bool, string> purchaseConsumableCompletedCallback)
	{
		InAppPurchaseManager.purchaseConsumableCompletedCallback = purchaseConsumableCompletedCallback;
		IAP.purchaseConsumableProduct(productId, PurchaseConsumableCompletedCallbackHandler);
	}

	public static void RestorePurchasedProducts(Action restorePurchasedProductsCompletedCallback)
	{}

	public static void Shutdown()
	{
		// Only the Google billing service is unbound; the billing event handlers stay attached.
		GoogleIAB.unbindService();
	}

	/// <summary>
	/// Both billing events feed the purchasing-supported callback, with a null message on success.
	/// </summary>
	private static void BillingSupportedEventHandler()
	{
		FirePurchasingSupportedCallback(true, null);
	}
	
	private static void BillingNotSupportedEventHandler(string errorMessage)
	{
		FirePurchasingSupportedCallback(false, errorMessage);
	}
	
	private static void ProductListReceivedCallbackHandler(List<IAPProduct> products)
	{
		if (productInformationCallback != null) {
			productInformationCallback(products);
		}
	}
	
	private static void PurchaseNonconsumableCompletedCallbackHandler(bool succeeded, string errorMessage)
	{
		if (purchaseNonconsumableCompletedCallback != null) {
			purchaseNonconsumableCompletedCallback(succeeded, errorMessage);
		}
	}
	
	private static void PurchaseConsumableCompletedCallbackHandler(bool succeeded, string errorMessage)
	{
		if (purchaseConsumableCompletedCallback != null) {
			purchaseConsumableCompletedCallback(succeeded, errorMessage);
		}
	}

	private static void FirePurchasingSupportedCallback(bool supported, string errorMessage)
	{
		if (purchasingSupportedCallback != null) {
			purchasingSupportedCallback(supported, errorMessage);
		}
	}

	private static void InitializeEventHandlers()
	{
		GoogleIABManager.billingSupportedEvent += BillingSupportedEventHandler;
		GoogleIABManager.billingNotSupportedEvent += BillingNotSupportedEventHandler;
	}
}
