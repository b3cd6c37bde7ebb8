using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using DataObjectStore;
using UnityEngine;

/// <summary>
/// Platform facts, store, paths and small helpers shared by the game.
/// </summary>
public static class Utils
{
	private const string ServerTimeFormat = "yyyy-MM-dd HH:mm:ss";

	public static RuntimePlatform Platform
	{
		get { return Application.platform; }
	}

	public static bool IsEditor
	{
		get { return Application.isEditor; }
	}

	public static bool IsMobile
	{
		get
		{
			RuntimePlatform platform = Platform;
			return platform == RuntimePlatform.IPhonePlayer || platform == RuntimePlatform.Android;
		}
	}

	public static bool IsTouch
	{
		get { return IsMobile; }
	}

	/// <summary>
	/// Mobile builds sell through their platform's store inside the game; every other build
	/// through the web.
	/// </summary>
	public static StoreType Store
	{
		get { return IsMobile ? StoreType.Game : StoreType.Web; }
	}

	public static string StoreName
	{
		get
		{
			switch (Platform)
			{
			case RuntimePlatform.IPhonePlayer:
				return "AppStore";
			case RuntimePlatform.Android:
				return "GooglePlay";
			default:
				return "Web";
			}
		}
	}

	/// <summary>
	/// Ends with a separator, so a file name can be appended directly.
	/// </summary>
	public static string StreamingAssetsDirectory
	{
		get { return Application.streamingAssetsPath + Path.DirectorySeparatorChar; }
	}

	public static MethodDataObject ConvertStringToMethod<T>(string method)
	{
		return new MethodDataObject(typeof(T), method);
	}

	/// <summary>
	/// With toUtc the local time is converted to UTC first.
	/// </summary>
	public static string TimeToServerFormat(DateTime time, bool toUtc)
	{
		if (toUtc)
		{
			time = time.ToUniversalTime();
		}
		return time.ToString(ServerTimeFormat, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Server times are UTC; with toLocal the result is converted to local time.
	/// </summary>
	public static DateTime ParseServerTime(string time, bool toLocal)
	{
		DateTime utc = DateTime.SpecifyKind(DateTime.Parse(time, CultureInfo.InvariantCulture), DateTimeKind.Utc);
		return toLocal ? utc.ToLocalTime() : utc;
	}

	public static bool Contains(string source, string value, StringComparison comparison)
	{
		return source != null && value != null && source.IndexOf(value, comparison) >= 0;
	}

	/// <summary>
	/// The last count characters, or the whole string when it is shorter.
	/// </summary>
	public static string GetLast(string source, int count)
	{
		if (source == null || count >= source.Length)
		{
			return source;
		}
		return source.Substring(source.Length - count);
	}

	/// <summary>
	/// Removes null and destroyed entries.
	/// </summary>
	public static void RemoveDefault<T>(ref List<T> list) where T : UnityEngine.Object
	{
		if (list != null)
		{
			list.RemoveAll(o => o == null);
		}
	}
}
