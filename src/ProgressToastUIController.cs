using UnityEngine;
using System;
using System.Collections;

/// Provides an API to set the display and behavior of the UIToast in the scene
/// Trigger an event to show toast by sending an event with Uyhnity GameObject.SendMessage()
/// Send the event "Show" and trigger Show function os

public class ProgressToastUIController : MonoBehaviour
{
	[SerializeField]
	private UILabel messageLabel;

	[SerializeField]
	private UILabel progressLabel;

	[SerializeField]
	private UISprite progressSprite;
	
	[SerializeField]
	private UITweener showTween;

    [SerializeField]
    private int maxProgressSpriteWidth = 800;
	
	private Action onMessageUpdate;

    public delegate void UpdateToastProgressHandler(string progressText, float progress);

    /// <summary>
    /// Sets the message and starts the delayed show, then returns a handler that the caller keeps
    /// and calls to push progress updates into this toast.
    /// </summary>
    public UpdateToastProgressHandler Show(string messageText)
    {
        messageLabel.text = messageText;

        StartCoroutine(ShowCoroutine());

        return new UpdateToastProgressHandler(OnUpdateToastProgress);
    }

    private void OnUpdateToastProgress(string progressText, float progress)
    {
        // Progress outside 0..1 is clamped first. For example, 0.5 with a width of 800 gives a
        // 400-pixel bar, and the bar is never narrower than 1.
        progress = Mathf.Clamp01(progress);
        progressLabel.text = progressText;
        progressSprite.width = Mathf.Clamp(Mathf.RoundToInt(progress * maxProgressSpriteWidth), 1, 800);
    }
	
	private IEnumerator ShowCoroutine()
	{
		// The toast appears only after waiting one full tween duration.
		yield return new WaitForSeconds(showTween.Duration);
		showTween.PlayForward();
	}
	
	public void Hide()
	{
		showTween.PlayReverse();
	}
}
