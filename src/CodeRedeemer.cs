/*
 * Sends the text of a label as a redeem code to the SmartFox server extension and reports the
 * server's reply message through a callback. Redeem registers a response listener and sends the
 * request. OnCodeRedeem unregisters the listener on the matching reply, records whether the result
 * code was OK, and passes the message on.
 */
using System;
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;

[Serializable]
public class CodeRedeemer
{
    public UILabel redeemLabel;

    private SmartFox sf;
    private Action<string> onComplete;
    private bool success = false;

    public bool Success
    {
        get { return success; }
    }

    public void Redeem(SmartFox sf, Action<string> onComplete)
    {
        string code = redeemLabel.text;
        // An empty label reports a prompt through the callback and sends nothing. Text made only
        // of spaces passes this check and is trimmed afterwards.
        if (string.IsNullOrEmpty(code))
        {
            if (onComplete != null)
            {
                onComplete("Please enter a code.");
            }
            return;
        }

        code = code.Trim();

        this.sf = sf;
        this.onComplete = onComplete;

        var request = new SFSObject();
        request.PutUtfString("CODE", code);
        this.sf.AddEventListener(SFSEvent.EXTENSION_RESPONSE, new EventListenerDelegate(OnCodeRedeem));
        this.sf.Send(new ExtensionRequest("REDEEM_CODE", request));
    }

    private void OnCodeRedeem(BaseEvent evt)
    {
        string cmd = (string)evt.Params["cmd"];
        var parameters = (SFSObject)evt.Params["params"];
        // Other extension responses pass through untouched, so the listener stays registered until
        // a REDEEM_CODE reply arrives.
        if (cmd == "REDEEM_CODE")
        {
            sf.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, new EventListenerDelegate(OnCodeRedeem));
            string responseCode = parameters.GetUtfString("RESULT_CODE");
            success = responseCode == "OK";
            Debug.Log("[REDEEM] Code redemption success: " + Success);
            if (onComplete != null)
            {
                onComplete(parameters.GetUtfString("RESULT_MESSAGE"));
            }
        }
    }
}
