/*
 * Extension helpers on EpisodeCode: they take the episode number from the enum name, map codes to
 * PermissionCode strings, step to the next defined value and compare codes by underlying value.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public static class EpisodeCodeExtensions
{
	public static int ToEpisodeNum(this EpisodeCode code)
	{
		string codeString = code.ToString();
		// Matches names like EP01_A: two or more letters, exactly two digits, then an optional _A
		// or _B suffix. EP02_B yields 2 and EP00 yields 0.
		var episodePattern = new Regex(@"^(?<prefix>[A-Za-z]{2,})(?<episodenumber>[0-9][0-9])(?:_(?<postfix>A|B))?$", RegexOptions.Multiline);
		var match = episodePattern.Match(codeString);
		if (match.Success && match.Groups != null && match.Groups.Count > 0)
		{
			var epNum = match.Groups["episodenumber"].Value;
			try
			{
				return Int32.Parse(epNum);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
		// Names that do not match, such as None, also give 0, the same result as EP00.
		return 0;
	}
	
	public static string ToPermissionCode(this EpisodeCode code)
	{
		switch (code)
		{
			case EpisodeCode.None:
				// None has no permission string and throws; codes not listed below throw
				// NotImplementedException.
				throw new NotSupportedException();
			case EpisodeCode.EP00:
				return PermissionCode.Prologue;
			case EpisodeCode.EP01_A:
				return PermissionCode.Episode01_A;
			case EpisodeCode.EP01_B:
				return PermissionCode.Episode01_B;
			case EpisodeCode.EP02_A:
				return PermissionCode.Episode02_A;
			case EpisodeCode.EP02_B:
				return PermissionCode.Episode02_B;
            case EpisodeCode.EP03:
                return PermissionCode.Episode03;
            case EpisodeCode.EP04:
                return PermissionCode.Episode04;
            default:
				throw new NotImplementedException();
		}
	}
	
	public static EpisodeCode GetNextEpisodeCode(this EpisodeCode code)
	{
		int intCode = (int)code;
		intCode++;
		
		// Takes the code whose integer value is one higher, or None when that value is not defined
		// in the enum.
		EpisodeCode castCode = (EpisodeCode)Enum.ToObject(typeof(EpisodeCode), intCode);
		
		if (Enum.IsDefined(typeof(EpisodeCode), castCode))
		{
			return castCode;
		}
		
		return EpisodeCode.None;
	}
	
	public static bool IsAfter(this EpisodeCode code, EpisodeCode beforeCode)
	{
		return (int)code > (int)beforeCode;
	}
}
