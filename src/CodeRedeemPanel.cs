/*
 * Code-entry panel: a button press or the Return key starts one redemption through the redeemer on
 * the game connection, and isRedeeming blocks repeats until a failure clears it. Success shows a
 * thank-you line and hides after one second. Failure shows the server message in the fail color.
 * Hide reports redeemer.Success to the callback given to Populate.
 */
using System;
using System.Collections;
using UnityEngine;

public class CodeRedeemPanel : UIGamePanel
{
    [SerializeField] private string buyUrl = "https://www.game-site.example/buy";

    [SerializeField] private UILabel messageLabel;
    [SerializeField] private Color failMessageColor;
    [SerializeField] private Color sucessMessageColor;

    [SerializeField] private CodeRedeemer redeemer;

    private bool isRedeeming;
    private Action<bool> onClose;

    private void Awake()
    {
        // Clears any text set on the label in the editor.
        messageLabel.text = null;
    }

    private void Update()
    {
        if (isRedeeming)
            return;

        if (Input.GetKeyDown(KeyCode.Return))
        {
            OnRedeemButtonPress();
        }
    }

    public void Populate(Action<bool> onClose)
    {
        this.onClose = onClose;
    }

    public override void Hide()
    {
        if (onClose != null)
            onClose(redeemer.Success);

        base.Hide();
    }

    public void OnRedeemButtonPress()
    {
        if (isRedeeming)
            return;
        
        // Never reset on success, so input stays blocked while the closing coroutine runs.
        isRedeeming = true;

        redeemer.Redeem(Singleton<GameCore>.Instance.SmartFox, msg =>
            {
                Plist ss = new Plist(){
                    {"success", redeemer.Success}
                };
                Log.TrackEvent("CodeRedeem", ss);
                
                if (redeemer.Success)
                {
                    StartCoroutine(HideSuccessCoroutine());
                }
                else 
                {
                    messageLabel.color = failMessageColor;
                    messageLabel.text = msg;
                    isRedeeming = false;
                }
            }
        );

    }

    private IEnumerator HideSuccessCoroutine()
    {
        messageLabel.color = sucessMessageColor;
        messageLabel.text = "Thank you, now entering the Aetherstep...";
        // The one-second pause lets the player read the line before Hide fires the callback.
        yield return new WaitForSeconds(1f);
        Hide();
    }

    public void OnBuyButtonPress()
    {
        Log.TrackEvent("CodeRedeemBuy", null);
        UnityEngine.Application.OpenURL(buyUrl);
    }
}
