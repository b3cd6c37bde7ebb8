/*
 * Feedback form: the send button is enabled only while the input differs from its placeholder, and
 * sending needs at least 25 characters after trimming before a SAVE_USER_REPORT request goes out.
 * A response listener is added before sending and removed when the matching command comes back,
 * and then a confirmation notice is shown.
 */
using UnityEngine;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Core;

public class FeedbackPanel : UIGamePanel {

	public UIInput description;
	[SerializeField] private UIButton sendButton;

	void Start () 
    {
        sendButton.isEnabled = false;
    }

	public void SendUserReport()
    {
	    string search = description.label.text;
	    // Example: 30 characters that include 10 spaces at the ends trim to 20 and are rejected
	    // with a notice.
	    if (string.IsNullOrEmpty(search) || search.Trim().Length < 25)
	    {
	        UIGamePanelManager.Instance.Show<GenericNotificationPanel>().Populate(AetherlightMessage.FeedbackTooShort);
	        return;
	    }

		SFSObject data = new SFSObject();
		data.PutUtfString("DESCRIPTION", search);
		data.PutUtfString("TYPE", "feedback");
		
		Log.TrackInfo("Feedback", "Sent feedback: " + search);

		// The listener is added before Send so the reply is heard; responses for other commands
		// are ignored and leave it attached.
		Singleton<GameCore>.Instance.SmartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnSendUserReport);
		Singleton<GameCore>.Instance.SmartFox.Send(new ExtensionRequest("SAVE_USER_REPORT", data));

		Hide();
	}

	private void OnSendUserReport(BaseEvent evt)
	{
		string cmd = (string) evt.Params["cmd"];
		if (cmd == "SAVE_USER_REPORT")
        {
			Singleton<GameCore>.Instance.SmartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnSendUserReport);
			UIGamePanelManager.Instance.Show<GenericNotificationPanel>().Populate(AetherlightMessage.SentFeedback);
		}
	}

	public void OnFeedbackMessageChange()
	{
		string text = description.label.text;
		bool canSubmit = !string.IsNullOrEmpty(text) && text != description.defaultText;
        sendButton.isEnabled = canSubmit;
	}

	public void OnForumsButtonPress()
	{
		Application.OpenURL("http://forums.game-site.example/");
	}
}
