/*
 * Maps platform and bundle-type enums to three-letter codes and back, gives rough per-type
 * download sizes, and builds the base bundle URL. GetBaseBundlePathForPlatform joins the local or
 * config base path with a platform subdirectory. BundleManager uses it for its baseBundlePath and
 * totals the size estimates for uncached content.
 */
using System;
using System.IO;
using Item;
using UnityEngine;

namespace Bundles
{
	public static class BundleUtility
	{
		/// <summary>
		/// AbbreviateBundleType and UnabbreviateBundleType both use these codes, so editing one
		/// changes both directions.
		/// </summary>
		private const string AbbreviatedQuestBundleType = "QST";
		private const string AbbreviatedItemBundleType = "ITM";
		private const string AbbreviatedNPCBundleType = "NPC";
		private const string AbbreviatedPropBundleType = "PRP";
		private const string AbbreviatedExplorableRoomBundleType = "EXR";
		private const string AbbreviatedBattleRoomBundleType = "BAR";
		private const string AbbreviatedEvleNexBundleType = "RES";
		private const string AbbreviatedAudioBundleType = "AUD";
		private const string AbbreviatedMusicBundleType = "MUS";
		private const string AbbreviatedGenericBundleType = "GEN";
		private const string AbbreviatedParticleBundleType = "PAR";
		private const string AbbreviatedAnimationBundleType = "ANM";

		/// <summary>
		/// Casting -1 sets every bit of the underlying value. AbbreviateBundlePlatform has no case
		/// for it and would throw.
		/// </summary>
		public static BundlePlatform AllPlatforms
		{
			get
			{
				return (BundlePlatform)(-1);
			}
		}

		public static string AbbreviateBundlePlatform(BundlePlatform platform)
		{
			switch (platform)
			{
			case BundlePlatform.WebPlayer:
				return "WEB";
			case BundlePlatform.OSX:
				return "OSX";
			case BundlePlatform.Windows:
				return "WIN";
			case BundlePlatform.iOS:
				return "IOS";
			case BundlePlatform.Android:
				return "AND";
			default:
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Uses '/', so Windows gives "WIN/" on every platform.
		/// </summary>
		public static string BundlePlatformToSubdirectory(BundlePlatform platform)
		{
			return BundleUtility.AbbreviateBundlePlatform(platform) + Path.AltDirectorySeparatorChar;
		}

		/// <summary>
		/// Editors map to their desktop platform. Any runtime platform not listed throws.
		/// </summary>
		public static BundlePlatform RuntimePlatformToBundlePlatform(RuntimePlatform platform)
		{
			switch (platform)
			{
			case RuntimePlatform.OSXWebPlayer:
			case RuntimePlatform.WindowsWebPlayer:
				return BundlePlatform.WebPlayer;
			case RuntimePlatform.OSXEditor:
			case RuntimePlatform.OSXPlayer:
				return BundlePlatform.OSX;
			case RuntimePlatform.WindowsPlayer:
			case RuntimePlatform.WindowsEditor:
				return BundlePlatform.Windows;
			case RuntimePlatform.IPhonePlayer:
				return BundlePlatform.iOS;
			case RuntimePlatform.Android:
				return BundlePlatform.Android;
			default:
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Unknown types give "???", which UnabbreviateBundleType rejects by throwing.
		/// </summary>
		public static string AbbreviateBundleType(BundleType type)
		{
			switch (type)
			{
			case BundleType.Quest:
				return AbbreviatedQuestBundleType;
			case BundleType.Item:
				return AbbreviatedItemBundleType;
			case BundleType.NPC:
				return AbbreviatedNPCBundleType;
			case BundleType.Prop:
				return AbbreviatedPropBundleType;
			case BundleType.ExplorableRoom:
				return AbbreviatedExplorableRoomBundleType;
			case BundleType.BattleRoom:
				return AbbreviatedBattleRoomBundleType;
			case BundleType.EvleNex:
				return AbbreviatedEvleNexBundleType;
			case BundleType.Audio:
				return AbbreviatedAudioBundleType;
			case BundleType.Music:
				return AbbreviatedMusicBundleType;
			case BundleType.Generic:
				return AbbreviatedGenericBundleType;
			case BundleType.Particle:
				return AbbreviatedParticleBundleType;
			case BundleType.Animation:
				return AbbreviatedAnimationBundleType;
			default:
				return "???";
			}
		}

		/// <summary>
		/// Logs the unmatched text before throwing.
		/// </summary>
		public static BundleType UnabbreviateBundleType(string type)
		{
			switch (type)
			{
			case BundleUtility.AbbreviatedQuestBundleType:
				return BundleType.Quest;
			case BundleUtility.AbbreviatedItemBundleType:
				return BundleType.Item;
			case BundleUtility.AbbreviatedNPCBundleType:
				return BundleType.NPC;
			case BundleUtility.AbbreviatedPropBundleType:
				return BundleType.Prop;
			case BundleUtility.AbbreviatedExplorableRoomBundleType:
				return BundleType.ExplorableRoom;
			case BundleUtility.AbbreviatedBattleRoomBundleType:
				return BundleType.BattleRoom;
			case BundleUtility.AbbreviatedEvleNexBundleType:
				return BundleType.EvleNex;
			case BundleUtility.AbbreviatedAudioBundleType:
				return BundleType.Audio;
			case BundleUtility.AbbreviatedMusicBundleType:
				return BundleType.Music;
			case BundleUtility.AbbreviatedGenericBundleType:
				return BundleType.Generic;
			case BundleUtility.AbbreviatedParticleBundleType:
				return BundleType.Particle;
			case BundleUtility.AbbreviatedAnimationBundleType:
				return BundleType.Animation;
			default:
				Debug.Log(type);
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Rough megabyte figures used for download totals. Item bundles are split by ItemDefn
		/// checks: 0.2 for media, 0.06 for popups and 0.03 for the rest.
		/// </summary>
		public static float GetApproxBundleSizeInMBs(BundleKey key)
		{
			switch (key.Type)
			{
			case BundleType.Quest:
				return 0.01f;
			case BundleType.Item:
				if (ItemDefn.IsMediaBundleKey(key))
				{
					return 0.2f;
				}
				if (ItemDefn.IsPopupBundleKey(key))
				{
					return 0.06f;
				}
				return 0.03f;
			case BundleType.NPC:
				return 0.4f;
			case BundleType.Prop:
				return 0.06f;
			case BundleType.ExplorableRoom:
				return 3.5f;
			case BundleType.BattleRoom:
				return 2.5f;
			case BundleType.EvleNex:
				return 0f;
			case BundleType.Audio:
				return 0.1f;
			case BundleType.Music:
				return 1.5f;
			case BundleType.Generic:
				return 0.2f;
			case BundleType.Particle:
				return 0.03f;
			case BundleType.Animation:
				return 0.02f;
			default:
				return 0f;
			}
		}

		public static string GetBaseBundlePath(bool local, BundleConfig config)
		{
			if (local)
			{
				return string.Format("{0}{1}/../{2}", "file://", Application.dataPath, "Bundles/");
			}
			if (config == null)
			{
				return null;
			}
			return config.BasePath;
		}

		/// <summary>
		/// A null or empty base stays null. Otherwise a config base "B/" on Android becomes
		/// "B/AND/". The strings are joined directly, so the base must end with a separator.
		/// </summary>
		public static string GetBaseBundlePathForPlatform(RuntimePlatform platform, bool local, BundleConfig config)
		{
			string baseBundlePath = BundleUtility.GetBaseBundlePath(local, config);
			if (string.IsNullOrEmpty(baseBundlePath))
			{
				return null;
			}
			BundlePlatform bundlePlatform = BundleUtility.RuntimePlatformToBundlePlatform(platform);
			string subdirectory = BundleUtility.BundlePlatformToSubdirectory(bundlePlatform);
			return string.Format("{0}{1}", baseBundlePath, subdirectory);
		}
	}
}
