/*
 * Keeps at most one popup from the Popups list open: ShowPopup closes the given popup if it is
 * open, and otherwise closes every other listed popup and opens it.
 */
using UnityEngine;

public class ScreenManager : MonoBehaviour {

	public static ScreenManager Instance;

	public GameObject[] Popups;

	void Start()
	{
		Instance = this;
	}
	
	public void ShowPopup(GameObject popup)
	{
		if (popup.activeSelf)
		{
			NGUITools.SetActive(popup, false);
			return;
		}

		foreach (var p in Popups)
		{
			if (p != popup)
			{
				NGUITools.SetActive(p, false);
			}
		}
		NGUITools.SetActive(popup, true);
	}

}
