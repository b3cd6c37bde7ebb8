/*
 * Drives a chat input that slides with a position tween. SendMessage posts non-empty text to the
 * server as a CHAT_MESSAGE request, logs it and clears the field.
 */
using UnityEngine;

using Sfs2X.Entities.Data;
using Sfs2X.Requests;

public class UIChatController : MonoBehaviour
{
	public UIInput chatInput;
	public TweenPosition tweenPos;
	public DrawWorldToGUI snap;
	private bool clicked;
	
	private void Start()
	{
		chatInput.isSelected = true;
	}
	
	private void OnClick()
	{
		// An empty send sets clicked, so the next click only clears that flag instead of
		// reselecting the input. Reselecting also needs the tween to be running forward.
		if (!clicked && tweenPos.direction == AnimationOrTween.Direction.Forward)
		{
			chatInput.isSelected = true;
		}
		else
		{
			clicked = false;
		}
	}
	
	public void Toggle()
	{
		tweenPos.enabled = true;
		tweenPos.Toggle();
	}
	
	public void SendMessage()
	{
		if(chatInput)
		{
			if (chatInput.value == string.Empty)
			{
				clicked = true;
				chatInput.isSelected = false;
			}
			else
			{
				string message = chatInput.value;
				
				SFSObject parameters = new SFSObject();
				parameters.PutUtfString("MESSAGE", message);
				
				GameCore.Instance.SmartFox.Send(new ExtensionRequest("CHAT_MESSAGE", parameters));

				Plist context = new Plist ();
				context.Add ("message", message);
				Log.TrackEvent ("Chat", context);

				chatInput.value = string.Empty;
			}
		}
	}
}
