using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

/// <summary>
/// The game's tracking facade: code reports info lines, events and analytics counters here, and
/// subscribers (the tracking manager) decide what to record and upload. Info lines also go to the
/// console. SubscribeLog handlers get the engine's log messages once the engine reports them
/// (Unity's log callback, which the engine stand-in does not offer yet).
/// </summary>
public static class Log
{
	private static event Action<string, string, LogType> onLog;
	private static event Action<string> onTrackInfo;
	private static event Action<string, Plist, string> onTrackEvent;
	private static event Action<string, float?, string> onTrackGA;
	public static void SubscribeLog(Action<string, string, LogType> handler)
	{
		onLog += handler;
	}

	public static void SubscribeTrackInfo(Action<string> handler)
	{
		onTrackInfo += handler;
	}

	public static void SubscribeTrackEvent(Action<string, Plist, string> handler)
	{
		onTrackEvent += handler;
	}

	public static void SubscribeTrackGA(Action<string, float?, string> handler)
	{
		onTrackGA += handler;
	}

	public static void TrackInfo(string message)
	{
		Debug.Log(message);
		if (onTrackInfo != null)
		{
			onTrackInfo(message);
		}
	}

	/// <summary>
	/// Recorded as "[tag] message".
	/// </summary>
	public static void TrackInfo(string tag, string message)
	{
		TrackInfo("[" + tag + "] " + message);
	}

	public static void TrackEvent(string name, Plist properties = null)
	{
		StringBuilder log = new StringBuilder(name);
		if (properties != null && properties.Count > 0)
		{
			List<string> pairs = new List<string>();
			foreach (KeyValuePair<string, object> p in properties)
			{
				pairs.Add(p.Key + "=" + Convert.ToString(p.Value, CultureInfo.InvariantCulture));
			}
			log.Append(" {").Append(string.Join(", ", pairs.ToArray())).Append("}");
		}
		if (onTrackEvent != null)
		{
			onTrackEvent(name, properties, log.ToString());
		}
	}

	public static void TrackGA(string name, float? value = null)
	{
		string log = value.HasValue ? name + " = " + value.Value.ToString(CultureInfo.InvariantCulture) : name;
		if (onTrackGA != null)
		{
			onTrackGA(name, value, log);
		}
	}
}
