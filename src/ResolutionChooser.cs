/*
 * Resolution and fullscreen control: on Awake it fills the popup with width-by-height strings for
 * screen modes between 4:3 and 16:9, then syncs the popup and fullscreen marker to the current
 * window. A popup change maps the chosen string back to a mode by list index and applies it, and
 * the toggle flips fullscreen at the same size. It follows GameCore's resolution change event
 * until it is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResolutionChooser : MonoBehaviour
{
	[SerializeField] private UIPopupList popupList;
	[SerializeField] private GameObject fullScreenParent;
	private List<Resolution> resolutions;
	private List<string> resolutionStrings;

	private static Resolution CurrentResolution
	{
		get 
		{ 
			// Takes the monitor mode, which carries the refresh rate, and swaps in the window's
			// width and height.
			Resolution r = Screen.currentResolution;
			r.width = Screen.width;
			r.height = Screen.height;
			return r;
		}
	}

	private void Awake()
	{
		if (!popupList)
		{
			Debug.LogError("[" + GetType().Name + "] Please assign all the elements in my inspector!");
			return;
		}

		resolutions = GetValidResolutions();
		resolutionStrings = new List<string>();
		foreach (Resolution r in resolutions)
		{
			resolutionStrings.Add(ToFriendlyString(r));
		}
		popupList.items = resolutionStrings;
		UpdateUI();
		
		Singleton<GameCore>.Instance.OnResolutionChange += OnResolutionChange;
	}

	private static List<Resolution> GetValidResolutions()
	{
		List<Resolution> resolutions = new List<Resolution>();
		foreach (Resolution r in Screen.resolutions)
		{
			// Only allow ratios between 4:3 and 16:9
			float ratio = (float) r.width / (float) r.height;
			// 1280x1024 gives 1.25 and is skipped; 1920x1080 equals 16:9 exactly and is kept.
			if (ratio < 4f / 3f || ratio > 16f / 9f)
			{
				continue;
			}

			resolutions.Add(r);
		}
		return resolutions;
	}

	public static Resolution GetDefaultResolution()
	{
		List<Resolution> resolutions = GetValidResolutions();
		// The last valid mode, or a zeroed default when no mode passes the ratio filter.
		return resolutions.Count > 0 ? resolutions[resolutions.Count - 1] : default(Resolution);
	}

	private void OnDestroy()
	{
		if (Singleton<GameCore>.IsCreated)
		{
			Singleton<GameCore>.Instance.OnResolutionChange -= OnResolutionChange;
		}
	}

	private void UpdateUI()
	{
		Resolution res = CurrentResolution;
		popupList.value = ToFriendlyString(res);
		fullScreenParent.SetActive(Screen.fullScreen);
	}

	private Resolution StringToResolution(string s)
	{
		// Strings and modes share indices, so a size listed at several refresh rates always
		// resolves to the first match.
		int index = resolutionStrings.IndexOf(s);
		if (index == -1)
		{
			Resolution res = CurrentResolution;
			Debug.LogError("Resolution " + s + " wasn't found, returning current resolution: " + ToFriendlyString(res) + "@" + res.refreshRate);
			return res;
		}

		return resolutions[index];
	}

	private void UpdateResolution(int width, int height, bool fullScreen, int refreshRate = 0)
	{
		// Don't do anything if we currently are at the exact same resolution
		if (width == Screen.width && height == Screen.height && fullScreen == Screen.fullScreen)
		{
			return;
		}

		// A rate of 0 uses the overload that leaves the refresh rate to Unity.
		if (refreshRate > 0)
		{
			Screen.SetResolution(width, height, fullScreen, refreshRate);
		}
		else
		{
			Screen.SetResolution(width, height, fullScreen);
		}
	}

	private static string ToFriendlyString(Resolution r)
	{
		return string.Format("{0}x{1}", r.width, r.height);
	}

	private void OnResolutionChange()
	{
		UpdateUI();
	}

	public void OnPopupListChange()
	{
		Resolution r = StringToResolution(popupList.value);
		UpdateResolution(r.width, r.height, Screen.fullScreen, r.refreshRate);
	}

	public void OnToggleFullscreen()
	{
		UpdateResolution(Screen.width, Screen.height, !Screen.fullScreen);
	}
}
