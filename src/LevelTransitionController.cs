using UnityEngine;

/// <summary>
/// The HUD's room-change countdown: shows where a portal leads and the seconds left before the
/// player is taken there. Portals reach it through the static instance.
/// </summary>
public class LevelTransitionController : MonoBehaviour
{
	public static LevelTransitionController instance;

	public GameObject timerRoot;
	public UILabel roomNameLabel;
	public UILabel countdownLabel;

	private float timeLeft;
	private bool counting;
	private RoomPortalTrigger portal;

	void Awake()
	{
		instance = this;
		ShowTimer(false);
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	public void ShowTimer(bool show)
	{
		if (timerRoot)
		{
			timerRoot.SetActive(show);
		}

		if (!show)
		{
			counting = false;
			portal = null;
		}
	}

	/// <summary>
	/// Starts counting down from seconds towards roomName. The portal is null for triggers that
	/// are no RoomPortalTrigger; a given portal that goes away (a room change) hides the timer.
	/// </summary>
	public void setCountdownTimer(int seconds, string roomName, RoomPortalTrigger trigger)
	{
		timeLeft = seconds;
		counting = true;
		portal = trigger;

		if (roomNameLabel)
		{
			roomNameLabel.text = roomName;
		}
		UpdateCountdownLabel();
	}

	void Update()
	{
		if (!counting)
		{
			return;
		}

		// Unity's null check: a destroyed portal compares equal to null while the reference stays.
		if (!ReferenceEquals(portal, null) && portal == null)
		{
			ShowTimer(false);
			return;
		}

		timeLeft = Mathf.Max(0f, timeLeft - Time.deltaTime);
		UpdateCountdownLabel();
	}

	// Whole seconds, rounded up: 1.2 s left shows "2".
	void UpdateCountdownLabel()
	{
		if (countdownLabel)
		{
			countdownLabel.text = Mathf.CeilToInt(timeLeft).ToString();
		}
	}
}
