using System;
using System.Collections.Generic;
using DataObjectStore;
using UnityEngine;

/// <summary>
/// String helpers, callable as StringUtil.X(s) or s.X().
/// </summary>
public static class StringUtil
{
	private static readonly string[] Newlines = { "\r\n", "\n", "\r" };

	/// <summary>
	/// Case-insensitive; throws ArgumentException for a name the enum lacks.
	/// </summary>
	public static T ParseEnum<T>(this string value) where T : struct
	{
		return (T)Enum.Parse(typeof(T), value.Trim(), true);
	}

	/// <summary>
	/// Lines that are empty or only whitespace are left out.
	/// </summary>
	public static string[] SplitStringByNewlines(this string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return new string[0];
		}
		List<string> lines = new List<string>();
		foreach (string line in text.Split(Newlines, StringSplitOptions.None))
		{
			if (line.Trim().Length > 0)
			{
				lines.Add(line);
			}
		}
		return lines.ToArray();
	}

	public static MethodDataObject ConvertStringToMethod<T>(this string method)
	{
		return Utils.ConvertStringToMethod<T>(method);
	}

	/// <summary>
	/// Splits text into pieces of at most size characters, in order.
	/// </summary>
	public static string[] Chunk(string text, int size)
	{
		List<string> chunks = new List<string>();
		for (int i = 0; i < text.Length; i += size)
		{
			chunks.Add(text.Substring(i, Math.Min(size, text.Length - i)));
		}
		return chunks.ToArray();
	}

	/// <summary>
	/// Wraps text in NGUI colour markup: [rrggbb]text[-].
	/// </summary>
	public static string NguiEncase(Color color, string text)
	{
		return string.Format("[{0:X2}{1:X2}{2:X2}]{3}[-]", ToByte(color.r), ToByte(color.g), ToByte(color.b), text);
	}

	private static int ToByte(float channel)
	{
		return (int)Math.Round(Math.Max(0f, Math.Min(1f, channel)) * 255f);
	}
}
