/*
 * Singleton that tracks the local user's permission string from a SmartFox user variable and runs
 * purchases that grant new permissions. Reinit waits for the variable, marks the manager Ready and
 * initializes InAppPurchaseManager, whose support callback sets PurchasingEnabled and fetches
 * Products. PurchaseProduct logs analytics events, buys through the App Store or Google Play path,
 * then asks the server to grant the product's permissions and reports a PurchaseResult. Later
 * changes to the variable arrive through GameCore's update event and are re-broadcast through
 * OnPermissionUpdate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities;
using UnityEngine;

public class PermissionManager : Singleton<PermissionManager>
{
    public delegate void PermissionUpdateHandler(string permissions);

    /// <summary>
    /// Starts with an empty handler, so raising it needs no null check even when nothing has
    /// subscribed.
    /// </summary>
    public event PermissionUpdateHandler OnPermissionUpdate = (string _) => { };

    private static IEnumerable<EpisodeCode> AllCodes = Enum.GetValues(typeof(EpisodeCode)).Cast<EpisodeCode>();

    /// <summary>
    /// Null until the coroutine or an update event sets it.
    /// </summary>
    private string currentPermissions;

    public string CurrentPermissions
    {
        get { return currentPermissions; }
    }

    /// <summary>
    /// Set once the permission variable has first been read; Reinit does not reset it.
    /// </summary>
    public bool Ready { get; private set; }

    public bool PurchasingEnabled { get; private set; }
    /// <summary>
    /// Filled by the product-information callback; null until then, or when the store returns no
    /// list.
    /// </summary>
    public List<Prime31.IAPProduct> Products { get; private set; }

    /// <summary>
    /// Survives scene loads and subscribes to GameCore's user-variable updates; OnDestroy removes
    /// the subscription.
    /// </summary>
    void Awake()
    {
        this.Ready = false;
        DontDestroyOnLoad(gameObject);
        Singleton<GameCore>.Instance.OnLocalUserVariableUpdate += HandleLocalUserVariableUpdate;
    }

    /// <summary>
    /// Each call starts another wait and, once that wait completes, another
    /// InAppPurchaseManager.Initialize.
    /// </summary>
    public void Reinit()
    {
        // The inner call is the private parameterless iterator below; the outer call is
        // MonoBehaviour.StartCoroutine, which runs it.
        StartCoroutine(StartCoroutine());
    }

    IEnumerator StartCoroutine()
    {
        // Polls once per frame until a local user exists and carries a permission variable.
        while (GameCore.instance.LocalUser == null || !GameCore.instance.LocalUser.ContainsVariable("permission"))
            yield return null;

        // A variable that is present but null leaves currentPermissions null while Ready is still
        // set.
        currentPermissions = GameCore.instance.LocalUser.GetVariable("permission") != null ? GameCore.instance.LocalUser.GetVariable("permission").GetStringValue() : null;
        Ready = true;
        // The first callback reports whether store billing is supported; the second handles
        // restored purchases.
        InAppPurchaseManager.Initialize(
            (purchasesAllowed, errorMessage) =>
            {
                Debug.Log("[PERMISSION_MANAGER] - Initialize - " + purchasesAllowed + string.Empty + (errorMessage != null ? ", " + errorMessage : string.Empty));
                PurchasingEnabled = purchasesAllowed;

                // Product data is requested only when the store reports purchasing as supported;
                // otherwise Products stays null.
                if (purchasesAllowed)
                {
                    InAppPurchaseManager.RequestProductInformation(
                        products =>
                        {
                            Products = products;
                            var productInformation = string.Empty;
                            // A null list is logged as a count of 0.
                            if (products != null)
                            {
                                foreach (var product in products)
                                {
                                    productInformation += product.productId + " (" + product.price + "): " + product.title + Environment.NewLine;
                                }
                            }

                            Debug.Log("[PERMISSION_MANAGER] - Request Product Information - " + (products != null ? products.Count : 0) + Environment.NewLine + productInformation);
                        });
                }
            },
            (usernameHash, productId) =>
            {
                // Receives a username hash and product id for a restored purchase, logs a
                // RestorePurchase event and records the hash in the keychain.
                Debug.Log("[PERMISSION_MANAGER] - Restore Product (" + productId + ")");

                const string eventName = "RestorePurchase";
                var parameters = new Plist
                {
                    { "store", Utils.Store.ToString() },
                    { "storename", Utils.StoreName },
                    { "product", productId }
                };
                Log.TrackEvent(eventName, parameters);

                SetStoredUsernameHash(usernameHash);
            });
    }

    void OnDestroy()
    {
        // Unsubscribes only when a GameCore singleton exists.
        if (Singleton<GameCore>.IsCreated)
            Singleton<GameCore>.Instance.OnLocalUserVariableUpdate -= HandleLocalUserVariableUpdate;
        InAppPurchaseManager.Shutdown();
    }

    void HandleLocalUserVariableUpdate(User user, ArrayList changedVars)
    {
        // Other variable changes are ignored; changedVars holds the names of the variables that
        // changed.
        if (!changedVars.Contains("permission"))
            return;

        // Replaces the stored string and raises OnPermissionUpdate with it, even before Ready is
        // set.
        currentPermissions = user.GetVariable("permission").GetStringValue();

        OnPermissionUpdate(currentPermissions);
    }

    /// <summary>
    /// Compares enum values against the highest episode the permission string grants. With LIFEPASS
    /// every code up to EP04 passes, and with empty permissions the limit is None.
    /// </summary>
    public bool HasEpisode(EpisodeCode episode)
    {
        return episode <= PermissionCode.ToEpisodeCode(this.CurrentPermissions);
    }

    public bool CanChat()
    {
        // Requires currentPermissions to be set; before that it is null and Contains throws.
        return this.currentPermissions.Contains(PermissionCode.Chat);
    }

    public void PurchaseProduct(Product product, Action<PurchaseResult> onComplete)
    {
        // Throws when no store is configured, and below when the platform is neither iPhone nor
        // Android.
        if (Utils.Store == StoreType.None)
            throw new System.NotSupportedException();

        const string eventNameStart = "PurchaseProductStart";
        var parametersStart = new Plist
        {
            { "store", Utils.Store.ToString() },
            { "storename", Utils.StoreName },
            { "product", product.Id }
        };
        // Each purchase logs PurchaseProductStart, then PreServerPurchaseProductSuccess after the
        // store step and PurchaseProductSuccess with an error flag after the server step, or else
        // PurchaseProductFail or PurchaseProductCancel.
        Log.TrackEvent(eventNameStart, parametersStart);

        // On iOS a store success is not final until the server grants the permissions; only then
        // does onComplete report Success.
        if (Utils.Platform == RuntimePlatform.IPhonePlayer)
        {
            this.PurchaseViaAppStore(
                product,
                (message) =>
                {
                    const string eventNamePreServerSuccess = "PreServerPurchaseProductSuccess";
                    var parametersPreServerSuccess = new Plist
                    {
                        { "store", Utils.Store.ToString() },
                        { "storename", Utils.StoreName },
                        { "product", product.Id }
                    };
                    Log.TrackEvent(eventNamePreServerSuccess, parametersPreServerSuccess);
                    
                    this.UpdatePermissionsOnPurchase(
                        product,
                        (success) =>
                        {
                            const string eventNameSuccess = "PurchaseProductSuccess";
                            var parametersSuccess = new Plist
                            {
                                { "store", Utils.Store.ToString() },
                                { "storename", Utils.StoreName },
                                { "product", product.Id },
                                { "error", !success }
                            };
                            Log.TrackEvent(eventNameSuccess, parametersSuccess);

                            if (success)
                            {
                                onComplete(new PurchaseResult { Success = true });
                            }
                            else
                            {
                                // The store step succeeded but the server grant did not, so this
                                // is reported as a failure with this message.
                                onComplete(new PurchaseResult { Message = "Server permissions failure" });
                            }
                        });
                },
                (message) =>
                {
                    const string eventNameFail = "PurchaseProductFail";
                    var parametersFail = new Plist
                    {
                        { "store", Utils.Store.ToString() },
                        { "storename", Utils.StoreName },
                        { "product", product.Id },
                        { "message", message }
                    };
                    Log.TrackEvent(eventNameFail, parametersFail);

                    onComplete(new PurchaseResult { Message = message });
                },
                (message) =>
                {
                    const string eventNameCancel = "PurchaseProductCancel";
                    var parametersCancel = new Plist
                    {
                        { "store", Utils.Store.ToString() },
                        { "storename", Utils.StoreName },
                        { "product", product.Id }
                    };
                    Log.TrackEvent(eventNameCancel, parametersCancel);

                    // A cancellation sets only DontShowFailFeedback and leaves Success at its
                    // default.
                    onComplete(new PurchaseResult { DontShowFailFeedback = true });
                });
        }
        else if (Utils.Platform == RuntimePlatform.Android)
        {
            // Android follows the iOS flow without a cancel path; the integer failure code is not
            // used here.
            this.PurchaseViaGooglePlay(
                product,
                () =>
                {
                    const string eventNamePreServerSuccess = "PreServerPurchaseProductSuccess";
                    var parametersPreServerSuccess = new Plist
                    {
                        { "store", Utils.Store.ToString() },
                        { "storename", Utils.StoreName },
                        { "product", product.Id }
                    };
                    Log.TrackEvent(eventNamePreServerSuccess, parametersPreServerSuccess);

                    this.UpdatePermissionsOnPurchase(
                        product,
                        (success) =>
                        {
                            const string eventPurhcaseSuccess = "PurchaseProductSuccess";
                            var parametersPurchaseSuccess = new Plist
                            {
                                { "store", Utils.Store.ToString() },
                                { "storename", Utils.StoreName },
                                { "product", product.Id },
                                { "error", !success }
                            };
                            Log.TrackEvent(eventPurhcaseSuccess, parametersPurchaseSuccess);

                            if (success)
                            {
                                onComplete(new PurchaseResult { Success = true });
                            }
                            else
                            {
                                onComplete(new PurchaseResult { Message = "Server permissions failure" });
                            }
                        });
                },
                (message, code) =>
                {
                    const string eventNameFail = "PurchaseProductFail";
                    var parametersFail = new Plist
                    {
                        { "store", Utils.Store.ToString() },
                        { "storename", Utils.StoreName },
                        { "product", product.Id },
                        { "message", message }
                    };
                    Log.TrackEvent(eventNameFail, parametersFail);

                    onComplete(new PurchaseResult { Message = message });
                });
        }
        else
        {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// Builds a TAGiveUserPermissionER on the SmartFox connection with onComplete, initializes it
    /// with the product's permission string and sends it; the request decides when onComplete runs.
    /// </summary>
    void UpdatePermissionsOnPurchase(Product product, Action<bool> onComplete)
    {
        var request = new TAGiveUserPermissionER(Singleton<GameCore>.instance.SmartFox, onComplete);
        request.Initialize(product.Permissions);
        request.Send(null);
    }

    /// <summary>
    /// Writes only when the keychain holds no username, so the first stored hash is kept; the entry
    /// is saved with username "hash" and the hash as its password.
    /// </summary>
    static void SetStoredUsernameHash(string usernameHash)
    {
        string username, password;
        KeyChainBinding.GetKeyChainData(out username, out password);

        if (string.IsNullOrEmpty(username))
            KeyChainBinding.SetKeyChainData("hash", usernameHash);
    }

    /// <summary>
    /// Reads back what SetStoredUsernameHash wrote: the password when a username exists, else null.
    /// onComplete runs synchronously.
    /// </summary>
    static void GetStoredUsernameHash(Action<string> onComplete)
    {
        string usernameHash = null;
        string username, password;
        KeyChainBinding.GetKeyChainData(out username, out password);

        if (!string.IsNullOrEmpty(username))
            usernameHash = password;

        onComplete(usernameHash);
    }

    void PurchaseViaAppStore(Product product, Action<string> onSuccess, Action<string> onFail, Action<string> onCancel)
    {
        Debug.Log("Purchasing product " + product.Id + " from App Store");
        GetStoredUsernameHash((hash) =>
        {
            // Blocks the purchase when a hash is stored and differs from the current username's
            // hash; with nothing stored the purchase goes ahead.
            if (hash != null && InAppPurchaseManager.CalculateApplicationUsernameHash() != hash)
            {
                //It looks like you have already purchased this for a different character, please continue using that character or request assistance.  
                const string eventNameCancel = "InvalidCharacterForPurchase";
                var parametersCancel = new Plist
                {
                    { "store", Utils.Store.ToString() },
                    { "storename", Utils.StoreName },
                    { "product", product.Id }
                };
                Log.TrackEvent(eventNameCancel, parametersCancel);

                // Both panel buttons end in onCancel, so the caller sees a cancellation either
                // way.
                var confirmationPanel = UIGamePanelManager.Instance.Show<GenericConfirmationPanel>(false);
                confirmationPanel.Populate("UHOH", "It looks like you have already purchased this for a different character, please continue using that character or request assistance below.", "Request Assistance", () =>
                {
                    var param = new Sfs2X.Entities.Data.SFSObject();
                    param.PutUtfString("DESCRIPTION", "Requesting assistance for a failed iOS purchase attempt caused by using multiple characters with a single iTunes accont");
                    param.PutUtfString("TYPE", "feedback");

					// Declared before it is assigned so the lambda can remove itself.
					Sfs2X.Core.EventListenerDelegate listener = null;
					listener = (evt) => 
					{
	                    // Only the SAVE_USER_REPORT response detaches the listener and shows the
	                    // thanks panel; other extension responses leave it attached.
	                    if ((string)(evt.Params["cmd"]) == "SAVE_USER_REPORT")
	                    {
							Singleton<GameCore>.Instance.SmartFox.RemoveEventListener(Sfs2X.Core.SFSEvent.EXTENSION_RESPONSE, listener);

	                        UIGamePanelManager.Instance.Show<GenericNotificationPanel>(false).Populate("Thanks", "We have received your request for assistance", "Ok");
	                    }
	                };

                    Singleton<GameCore>.Instance.SmartFox.AddEventListener(Sfs2X.Core.SFSEvent.EXTENSION_RESPONSE, listener);
                    Singleton<GameCore>.Instance.SmartFox.Send(new Sfs2X.Requests.ExtensionRequest("SAVE_USER_REPORT", param));

                    // Called right after sending, without waiting for the server's reply.
                    onCancel("Requested assistance");
                }, "Close", () =>
                    {
                        onCancel("Declined to request assistance");
                    });
            }
            else if (PurchasingEnabled)
            {
                // iOS buys a nonconsumable. On success the current username hash is stored, so
                // later purchases under another username fail the check above.
                InAppPurchaseManager.PurchaseNonconsumableProduct(
                    product.Id,
                    (purchaseSuccess, purchaseMessage) =>
                    {
                        Debug.Log("[PERMISSION_MANAGER] - Purchase Consumbable Product (" + product.Id + ") - " + purchaseSuccess + ", " + purchaseMessage);

                        if (purchaseSuccess)
                        {
                            SetStoredUsernameHash(InAppPurchaseManager.CalculateApplicationUsernameHash());
                            onSuccess("success");
                        }
                        else
                        {
                            onFail(purchaseMessage);
                        }
                    });
            }
            else
            {
                // PurchasingEnabled stays false until the billing support callback reports true.
                onFail("In-App Purchasing is not currently available");
            }
        });
    }

    void PurchaseViaGooglePlay(Product product, Action onSuccess, Action<string, int> onFail)
    {
        Debug.Log("Purchasing product " + product.Id + " from Google Play");
        
        if (PurchasingEnabled)
        {
            // Android buys the same product id as a consumable.
            InAppPurchaseManager.PurchaseConsumableProduct(product.Id, (succeeded, errorMessage) =>
            {
                Debug.Log("[PERMISSION_MANAGER] - Purchase Consumbable Product (" + product.Id + ") - " + succeeded + ", " + errorMessage);
                
                if (succeeded)
                {
                    onSuccess();
                }
                else
                {
                    // -1 is passed as the failure code in both Android failure cases.
                    onFail(errorMessage, -1);
                }
            });
        }
        else
        {
            onFail("In-App Purchasing is not currently available", -1);
        }
    }

    public void RestorePurchases(Action<PurchaseResult> onComplete)
    {
        // With purchasing enabled, completion depends on InAppPurchaseManager invoking the
        // supplied action; otherwise the failure is reported at once.
        if (PurchasingEnabled)
        {
            InAppPurchaseManager.RestorePurchasedProducts(new Action(() => {
                onComplete(new PurchaseResult { Success = true });
            }));
        }
        else
        {
            onComplete(new PurchaseResult { Message = "In-App Purchasing is not currently available" });
        }
    }
}
