using UnityEngine;

/// <summary>
/// The game's input helper. A secondary action (what opens an item's or a player's info) is a
/// right click, or a press held for secondaryHoldTime seconds.
/// </summary>
public class InputManager : Singleton<InputManager>
{
	public float secondaryHoldTime = 0.6f;

	private float pressStart = -1f;

	void Update()
	{
		if (Input.GetMouseButtonDown(0))
		{
			pressStart = Time.realtimeSinceStartup;
		}
		else if (!Input.GetMouseButton(0))
		{
			pressStart = -1f;
		}
	}

	public bool HasSecondaryActionOccurred()
	{
		if (Input.GetMouseButtonDown(1))
		{
			return true;
		}

		return pressStart >= 0f && Time.realtimeSinceStartup - pressStart >= secondaryHoldTime;
	}
}
