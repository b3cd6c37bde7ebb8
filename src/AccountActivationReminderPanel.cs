/*
 * Reminder panel: confirming sends a verification-email extension request with an empty payload
 * and closes, and declining just closes.
 */
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;

public class AccountActivationReminderPanel : UIGamePanel
{
    [SerializeField] private UILabel descriptionLabel;

    public void Populate(long daysLeft, string emailAddress)
    {
        string daysText = "day";
        // Only exactly 1 gives the singular; 0 or negative counts get the plural.
        if (daysLeft != 1)
            daysText += "s";

        // The label's own text is the format template, so a second Populate formats text that has
        // already been filled in.
        descriptionLabel.text = string.Format(descriptionLabel.text, daysLeft, daysText, emailAddress);
    }

    public void OnConfirmButtonPress()
    {
        Singleton<GameCore>.Instance.SmartFox.Send(new ExtensionRequest("SEND_VERIFICATION_EMAIL", new SFSObject()));
        Hide();
    }

    public void OnDeclineButtonPress()
    {
        Hide();
    }

    public void OnLinkClicked()
    {
        UnityEngine.Application.OpenURL("https://www.game-site.example/help/contact-us");
    }
}
