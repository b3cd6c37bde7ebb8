/*
 * Collects card details in separate inputs and checks only their lengths. It then sends them, with
 * the chosen membership id, to the server as a PAYMENT extension request. Submit registers
 * OnStorePaymentSubmit just before sending. The handler ignores other extension responses and
 * unregisters itself on the PAYMENT reply. On success it opens PaymentFeedbackPanel with the
 * transaction id and hides this panel; otherwise it shows the server's message.
 */
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;

public class PaymentPanel : UIGamePanel
{
	#region Public Variables
	/// <summary>
	/// Set by StoreMembership.Buy right after the panel is shown, and sent as membershipId.
	/// </summary>
	public int storeMembershipId;
	public UIInput cardNumber1;
	public UIInput cardNumber2;
	public UIInput cardNumber3;
	public UIInput cardNumber4;
	public UIInput expirationMonth;
    public UIInput expirationYear;
    public UIInput cvc;
	public UILabel errorFeedback;
    public UIButton submitButton;
	#endregion

	public override void Show()
	{
		base.Show();
	}

	public override void Hide()
	{	
		base.Hide();
	}

	public void Submit() 
	{

		// Each of the four groups needs at least 4 characters, month and year at least 2, and CVC
		// at least 3. The first failing check sets errorFeedback and stops.
		if (cardNumber1.value.Length < 4 || cardNumber2.value.Length < 4 || cardNumber3.value.Length < 4 || cardNumber4.value.Length < 4)
		{
			errorFeedback.text = "Missing card number";
			return;
        }

        if (expirationMonth.value.Length < 2 || expirationYear.value.Length < 2)
        {
            errorFeedback.text = "Missing Expiration Date";
            return;
        }

        if (cvc.value.Length < 3)
        {
            errorFeedback.text = "Missing CVC";
            return;
        }

        // Stays disabled until the PAYMENT reply arrives, which is the only place it is
        // re-enabled.
        submitButton.isEnabled = false;

		SFSObject obj = new SFSObject();
		// The four groups are joined with no separator, so four 4-digit groups become one
		// 16-character string.
		obj.PutUtfString("card_number", cardNumber1.value + cardNumber2.value + cardNumber3.value + cardNumber4.value);
		obj.PutInt("exp_month", int.Parse(expirationMonth.value));
		obj.PutInt("exp_year", int.Parse(expirationYear.value));
        obj.PutUtfString("card_cvc", cvc.value);
        obj.PutInt("membershipId", storeMembershipId);

        GameCore.Instance.SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnStorePaymentSubmit);
        GameCore.Instance.SmartFox.Send(new ExtensionRequest("PAYMENT", obj));
    }

    private void OnStorePaymentSubmit( BaseEvent evt )
    {
        string cmd = (string)evt.Params["cmd"];
        if( cmd == "PAYMENT" )
        {
            GameCore.Instance.SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnStorePaymentSubmit);

            submitButton.isEnabled = true;

            ISFSObject obj = (SFSObject)evt.Params["params"];
            string resultCode = obj.GetUtfString("RESULT_CODE");

            if (resultCode == "OK")
            {
                string _transactionId = obj.GetUtfString("transactionId");

                PaymentFeedbackPanel panel = UIGamePanelManager.Instance.Show<PaymentFeedbackPanel>(false);
                panel.transactionId.text = _transactionId;

                Hide();
            }

            else
            {
                string resultMessage = obj.GetUtfString("RESULT_MESSAGE");

                errorFeedback.text = resultMessage;

            }
        }
    }
}
