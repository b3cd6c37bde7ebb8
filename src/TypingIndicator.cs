using UnityEngine;

/// <summary>
/// The "is typing" bubble over a player: shown while that player is writing a chat message.
/// </summary>
public class TypingIndicator : MonoBehaviour
{
	// The bubble; this object itself when not set.
	public GameObject indicator;

	void Awake()
	{
		if (indicator == null)
		{
			indicator = gameObject;
		}
	}

	public void Show(bool show)
	{
		GameObject target = indicator != null ? indicator : gameObject;
		target.SetActive(show);
	}
}
