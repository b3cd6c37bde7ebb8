/*
 * Paywall for the current episode. Show picks the page configured for the active store and
 * episode, hides the HUD and logs an open event with a timestamp, and Hide logs how long the panel
 * was open and restores the HUD. On the game store, two episode-pack products are offered, and
 * each purchase blocks input until its result arrives. Web builds only get a test purchase through
 * a confirmation dialog, and iOS shows a restore-purchases button. A successful purchase, test
 * unlock or voucher redemption flushes every portal trigger's pending transition before closing.
 */
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using System;
using System.Collections.Generic;
using UnityEngine;
using QuestSystem;

public class UIEpisodePaywallPanel : UIGamePanel
{
    /// <summary>
    /// Inspector entry that links a store and an episode to the page shown for them.
    /// </summary>
    [Serializable]
    private struct StorePageReference
    {
        public StoreType Store;
        public EpisodeCode CurrentEpisode;
        public StorePageUIController Page;
    }

    [SerializeField] private List<StorePageReference> pages;
    [SerializeField] private GameObject waitingBlocker;
    [SerializeField] private GameObject restorePurchasesButtonParent;
    [SerializeField] private CodeRedeemer redeemer;

    private StorePageReference currentPage;
    /// <summary>
    /// Filled only on the game store; on other stores, whatever they held before is passed to the
    /// page.
    /// </summary>
    private Product singleProduct, dualProduct;
    /// <summary>
    /// Real time of the last ShowPage, which Hide uses to work out how long the paywall stayed
    /// open.
    /// </summary>
    private float openTime;

    public override void Show()
    {
        base.Show();

        // The audio cue plays before the page is chosen, so it sounds even if ShowPage then
        // throws.
        AR_AudioManager.Instance.PlayUIAudio("MenuPanelOpen");
        ShowPage(QuestManager.Instance.CurrentEpisode);
        UIGamePanelManager.Instance.HideHUD();

        bool isIOS = Utils.Platform == RuntimePlatform.IPhonePlayer;
        restorePurchasesButtonParent.SetActive(isIOS);
    }

    public override void Hide()
    {
        // Hide always logs, using the episode of the last page that was shown.
        float closeTime = Time.realtimeSinceStartup;
        // Example: opened at 120.0 s real time and closed at 165.5 s logs a duration of 45.5.
        float duration = closeTime - openTime;
        
        // The store type and name are read from Utils at close time, not from the page.
        Plist ss = new Plist
        {
            {"ep", currentPage.CurrentEpisode.ToString()},
            {"store", Utils.Store.ToString()},
            {"storename", Utils.StoreName},
            {"duration", duration}
        };

        Log.TrackEvent("PaywallClose", ss);
        UIGamePanelManager.Instance.ShowHUD();
        base.Hide();
    }

    private void ResetTransitions()
    {
        // Runs before Hide on every unlock path and clears each RoomPortalTrigger's pending
        // transition.
        UnityEngine.Object[] triggers = FindObjectsOfType(typeof(RoomPortalTrigger));
        foreach (RoomPortalTrigger trigger in triggers)
        {
            trigger.FlushTransition();
        }
    }

    private void BlockInput(bool block)
    {
        // The blocker object and the page buttons are toggled together, and either may be missing.
        if (waitingBlocker)
            waitingBlocker.SetActive(block);

        // currentPage stays a default struct until ShowPage succeeds, so Page may be null here.
        if (currentPage.Page)
            currentPage.Page.EnableButtons(!block);
    }
        
    private void ShowPage(Episode currentEpisode)
    {
        // A result whose episode is None is treated as having no page and throws.
        StorePageReference pageReference = pages.Find(p => p.Store == Utils.Store && p.CurrentEpisode == currentEpisode.Code);
        if (pageReference.CurrentEpisode == EpisodeCode.None)
            throw new NotImplementedException();

        if (Utils.Store == StoreType.Game)
        {
            // Pack sizes 1 and 2 for the page's episode.
            singleProduct = Product.ForEpisodePack(pageReference.CurrentEpisode, 1);
            dualProduct = Product.ForEpisodePack(pageReference.CurrentEpisode, 2);
        }

        // The page receives both products in the order single, dual.
        pageReference.Page.Show(new[] { singleProduct, dualProduct });
        // Stored only after the page's Show returns.
        currentPage = pageReference;

        Plist ss = new Plist()
        {
            { "ep", currentEpisode.Code.ToString() },
            {"store", Utils.Store.ToString()},
            {"storename", Utils.StoreName}
        };
        Log.TrackEvent("PaywallOpen", ss);
        openTime = Time.realtimeSinceStartup;
    }

    public void OnWebStoreButtonPress()
    {
        // Test purchase path only; every other store throws.
        if (Utils.Store != StoreType.Web)
            throw new NotSupportedException();

        GenericConfirmationPanel ver = UIGamePanelManager.Instance.Show<GenericConfirmationPanel>();
        ver.Populate(
            "FAKE BUY",
            "Fake purchase next episode?",
            "Buy",
            () =>
            {
                // Unlocks every permission tied to the current quest episode, read when the player
                // confirms.
                string[] permissions = Product.GetProductPermissions(QuestManager.Instance.CurrentEpisode.Code);
                foreach(string p in permissions)
                    CommandManager.Instance.UnlockEpisode(p);

                ResetTransitions();
                Hide();
            },
            "Cancel"
        );
    }

    public void OnGameStoreSingleEpisodeButtonPress()
    {
        // Logged before input is blocked, so the tap is recorded even if the purchase never
        // reports back.
        Plist ss = new Plist()
        {
            { "ep", currentPage.CurrentEpisode.ToString() },
            { "store", Utils.Store.ToString() },
            { "storename", Utils.StoreName },
            { "product", singleProduct.Id }
        };
        Log.TrackEvent("BuyNowButton", ss);
        
        BlockInput(true);
        // The result may arrive after the panel is destroyed; the this checks in the notice
        // callbacks use Unity's destroyed-object test to skip work.
        Singleton<PermissionManager>.Instance.PurchaseProduct(singleProduct, result =>
            {
                UnityEngine.Debug.Log("Product purchase " + singleProduct.Id + ": success=" + result.Success + " showFailFeedback=" + result.DontShowFailFeedback + " message=" + result.Message);
                
                // Input stays blocked after a success; the panel closes when the notice is
                // dismissed.
                if (result.Success)
                {
                    GenericNotificationPanel ver = UIGamePanelManager.Instance.Show<GenericNotificationPanel>();
                    ver.Populate("Congrats", "Purchase was a big success, enjoy your next episode!", "Yay", () =>
                    {
                        if (this)
                        {
                            ResetTransitions();
                            Hide();
                        }
                    }, true);
                }
                else
                {
                    // When the result asks for no feedback, input is unblocked at once; otherwise
                    // it is unblocked only after the error notice is dismissed.
                    if (result.DontShowFailFeedback)
                    {
                        BlockInput(false);
                    }
                    else
                    {
                        GenericNotificationPanel ver = UIGamePanelManager.Instance.Show<GenericNotificationPanel>();
                        ver.Populate("Uhoh", "Purchase went a bit sideways, please try again", "Ok", () =>
                        {
                            if (this)
                                BlockInput(false);
                        }, true);
                    }
                }
            }
        );
    }

    public void OnGameStoreDualEpisodeButtonPress()
    {
        Plist ss = new Plist()
        {
            { "ep", currentPage.CurrentEpisode.ToString() },
            { "store", Utils.Store.ToString() },
            { "storename", Utils.StoreName },
            { "product", dualProduct.Id }
        };
        Log.TrackEvent("BuyNowButton", ss);

        BlockInput(true);
        // Same flow as the single pack, using the dual product.
        Singleton<PermissionManager>.Instance.PurchaseProduct(dualProduct, result => {

            UnityEngine.Debug.Log("Product purchase " + dualProduct.Id + ": success=" + result.Success + " showFailFeedback=" + result.DontShowFailFeedback + " message=" + result.Message);
            
            if (result.Success)
            {
                GenericNotificationPanel ver = UIGamePanelManager.Instance.Show<GenericNotificationPanel>();
                ver.Populate("Congrats", "Purchase was a big success, enjoy your next episode!", "Yay", () =>
                {
                    if (this)
                    {
                        ResetTransitions();
                        Hide();
                    }
                }, true);
            }
            else
            {
                if (result.DontShowFailFeedback)
                {
                    BlockInput(false);
                }
                else
                {
                    GenericNotificationPanel ver = UIGamePanelManager.Instance.Show<GenericNotificationPanel>();
                    ver.Populate("Uhoh", "Purchase went a bit sideways, please try again", "Ok", () =>
                    {
                        if (this)
                            BlockInput(false);
                    }, true);
                }
            }
        });
    }

    public void OnRestorePurchasesButtonPress()
    {
        // Either outcome only shows a notice; nothing on the paywall changes.
        Singleton<PermissionManager>.Instance.RestorePurchases(result =>
            {
                Log.TrackEvent("RestorePurchases", new Plist
                {
                    { "store", Utils.Store.ToString() },
                    { "storename", Utils.StoreName },
                    { "success", result.Success }
                });

                GenericNotificationPanel ver = UIGamePanelManager.Instance.Show<GenericNotificationPanel>();
                if (result.Success)
                {
                    // With a null callback, dismissing only hides the notice.
                    ver.Populate("Thanks", "Your purchases were successfully restored, please continue.", "Ok", null, true);
                }
                else
                {
                    ver.Populate("Sorry", "Your purchases were unable to be restored.\nFor additional support, please visit www.game-site.example.", "Ok", null, true);
                }
            }
        );
    }

    public void OnRedeemCodeButtonPress()
    {
        // Success closes the paywall through the notice callback after flushing transitions;
        // failure logs the message and shows it.
        redeemer.Redeem(Singleton<GameCore>.Instance.SmartFox, msg =>
            {
                if (redeemer.Success)
                {
                    UIGamePanelManager.Instance.Show<GenericNotificationPanel>().Populate(
                        "Yay!",
                        "Your gift voucher has been successfully redeemed.",
                        "Ok",
                        () => 
                        {
                            ResetTransitions();
                            Hide();
                        },
                        true
                    );
                }
                else
                {
                    Debug.LogError("Failed to redeem gift voucher: " + msg);
                    // The redeemer's message is shown to the player as it is.
                    UIGamePanelManager.Instance.Show<GenericNotificationPanel>().Populate("Uhoh", msg, "Ok", null, true);
                }
            }
        );
    }
}
