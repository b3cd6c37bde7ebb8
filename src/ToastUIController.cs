using UnityEngine;
using System;
using System.Collections;

/// Provides an API to set the display and behavior of the UIToast in the scene
/// Trigger an event to show toast by sending an event with Uyhnity GameObject.SendMessage()
/// Send the event "Show" and trigger Show function os
public class ToastUIController : MonoBehaviour
{
	[SerializeField]
	private UILabel buttonLabel;

	[SerializeField]
	private UILabel messageLabel;
	
	[SerializeField]
	private UITweener showTween;

	private Action onButtonPress;

	/// <summary>
	/// The button text and callback are optional. With no callback, pressing the button only hides
	/// the toast.
	/// </summary>
	public void Show(string messageText, string buttonText = null, Action onButtonPress = null)
	{
		messageLabel.text = messageText;
		buttonLabel.text = buttonText;
		// Replaces any callback from an earlier Show, so only the latest one runs.
		this.onButtonPress = onButtonPress;
		StartCoroutine(ShowCoroutine());
	}
	
	private IEnumerator ShowCoroutine()
	{
		yield return new WaitForSeconds(showTween.Duration);
		showTween.PlayForward();
	}
	
	public void Hide()
	{
		showTween.PlayReverse();
	}
	
	public void NGUI_OnToastButtonPress()
	{
		// The callback runs before the toast starts hiding.
		if(onButtonPress != null)
		{
			onButtonPress();
		}
		
		Hide();
	}
}
