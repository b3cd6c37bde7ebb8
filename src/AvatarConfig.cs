using System;
using System.Collections.Generic;
using UnityEngine;

using Bundles;
using Item;
using Requests;
using Xml;

/// <summary>
/// What a player character looks like: gender, named colours and the item worn in each slot.
/// ToString gives the XML form that is sent to the server (the "avatar" user variable, sign-up and
/// AVATAR_CRTN) and ParseConfig reads it back, for example:
/// &lt;avatar gender='M'&gt;&lt;cp&gt;&lt;c key='sb' r='0.9' .../&gt;&lt;/cp&gt;&lt;uitem slot='Body' itemkey='BODY_StarterRags' count='0'/&gt;&lt;/avatar&gt;
/// </summary>
public class AvatarConfig
{
	public enum EquipableSlots
	{
		Body,
		Head,
		Hair,
		Hat,
		Mask,
		Melee,
		Gauntlet,
	}

	private const string RootNodeName = "avatar";
	private const string GenderAttributeName = "gender";
	private const string SlotAttributeName = "slot";
	private const string UserItemNodeName = "uitem";
	private const string ColorPackNodeName = "cp";

	private const string DefaultBodyKey = "BODY_StarterRags";

	#region Presets
	// Colours a new character starts with. The creation screen sets the clothes presets to the
	// dye it picked, and the starter rags item is saved with them.
	public static Color presetSkinBase = new Color(0.93f, 0.76f, 0.62f, 1f);
	public static Color presetSkinHigh = new Color(0.98f, 0.86f, 0.76f, 1f);
	public static Color presetHairBase = new Color(0.30f, 0.19f, 0.11f, 1f);
	public static Color presetHairHigh = new Color(0.47f, 0.32f, 0.19f, 1f);
	public static Color presetHairAccessory = new Color(0.18f, 0.20f, 0.24f, 1f);
	public static Color presetLipsBlush = new Color(0.86f, 0.55f, 0.50f, 1f);
	public static Color presetEyes = new Color(0.25f, 0.45f, 0.60f, 1f);
	public static Color presetClothes1 = new Color(0.50f, 0.28f, 0.0f, 1f);
	public static Color presetClothes2 = new Color(0.18f, 0.20f, 0.24f, 1f);
	#endregion

	public Gender gender;
	public ColorPack characterColors;
	public Dictionary<EquipableSlots, UserItem> itemSlots;

	public AvatarConfig()
	{
		gender = Gender.MALE;
		characterColors = new ColorPack();
		itemSlots = new Dictionary<EquipableSlots, UserItem>();
	}

	/// <summary>
	/// A new character: the preset colours, the starter rags and, once the item definitions are
	/// loaded, the first head and hair body parts.
	/// </summary>
	public static AvatarConfig CreateDefault(bool isMale)
	{
		AvatarConfig config = new AvatarConfig();
		config.gender = isMale ? Gender.MALE : Gender.FEMALE;

		config.characterColors.colors["sb"] = presetSkinBase;
		config.characterColors.colors["sh"] = presetSkinHigh;
		config.characterColors.colors["hb"] = presetHairBase;
		config.characterColors.colors["hh"] = presetHairHigh;
		config.characterColors.colors["ha"] = presetHairAccessory;
		config.characterColors.colors["lb"] = presetLipsBlush;
		config.characterColors.colors["eye"] = presetEyes;

		config.ResetItemToDefault(EquipableSlots.Body);
		config.ResetItemToDefault(EquipableSlots.Head);
		config.ResetItemToDefault(EquipableSlots.Hair);

		return config;
	}

	/// <summary>
	/// Reads the form ToString writes. An empty string gives the default male character. Slots with
	/// a name this client does not know are skipped.
	/// </summary>
	public static AvatarConfig ParseConfig(string configXml)
	{
		if (string.IsNullOrEmpty(configXml))
		{
			return CreateDefault(true);
		}

		XMLNode root = XMLNodeHandler.convert(configXml);
		AvatarConfig config = new AvatarConfig();

		config.gender = root.GetString(GenderAttributeName) == Gender.FEMALE.name ? Gender.FEMALE : Gender.MALE;
		config.characterColors = ColorPack.CreateFromNode(root.GetFirstNodeOfType(ColorPackNodeName));

		foreach (XMLNode itemNode in root.GetNodesOfType(UserItemNodeName))
		{
			string slotName = itemNode.GetString(SlotAttributeName);
			if (string.IsNullOrEmpty(slotName) || !Enum.IsDefined(typeof(EquipableSlots), slotName))
			{
				Debug.LogWarning("[AvatarConfig] Skipping item in unknown slot \"" + slotName + "\"");
				continue;
			}

			UserItem item = new UserItem();
			item.FromXML(itemNode);
			config.itemSlots[(EquipableSlots)Enum.Parse(typeof(EquipableSlots), slotName)] = item;
		}

		return config;
	}

	public override string ToString()
	{
		XMLNode root = new XMLNode(RootNodeName);
		root.SetAttribute(GenderAttributeName, gender.name);
		root.AddNode(characterColors.ToXml());

		// Written in slot order, so equal configs give equal strings.
		foreach (EquipableSlots slot in Enum.GetValues(typeof(EquipableSlots)))
		{
			UserItem item;
			if (itemSlots.TryGetValue(slot, out item) && item != null)
			{
				XMLNode itemNode = item.ToXML();
				itemNode.SetAttribute(SlotAttributeName, slot.ToString());
				root.AddNode(itemNode);
			}
		}

		return root.ToString();
	}

	#region Items
	public void EquipItem(EquipableSlots slot, UserItem item)
	{
		itemSlots[slot] = item;
	}

	/// <summary>
	/// A character always has a body, head and hair, so those slots go back to their default;
	/// every other slot is emptied.
	/// </summary>
	public void UnequipItem(EquipableSlots slot)
	{
		ResetItemToDefault(slot);
	}

	/// <summary>
	/// Body gets the starter rags in the preset clothes colours. Head and hair get the first body
	/// part of that kind (by key) while the item definitions are loaded. A slot without a default is
	/// emptied.
	/// </summary>
	public void ResetItemToDefault(EquipableSlots slot)
	{
		UserItem item = CreateDefaultItem(slot);
		if (item == null)
		{
			itemSlots.Remove(slot);
		}
		else
		{
			itemSlots[slot] = item;
		}
	}

	private static UserItem CreateDefaultItem(EquipableSlots slot)
	{
		switch (slot)
		{
		case EquipableSlots.Body:
			UserItem body = new UserItem(DefaultBodyKey, 0);
			XMLNode details = body.Details;
			details.SetAttribute("clr1", presetClothes1.ToString());
			details.SetAttribute("clr2", presetClothes2.ToString());
			body.SetDetails(details);
			return body;
		case EquipableSlots.Head:
		case EquipableSlots.Hair:
			ItemDefn first = null;
			if (ItemManager.Exists && ItemManager.Instance.IsReady)
			{
				foreach (ItemDefn defn in ItemManager.Instance.ItemDefinitionsToList())
				{
					if (defn.category == ItemCategory.BodyPart && defn.subCategory == slot.ToString()
						&& (first == null || string.CompareOrdinal(defn.key, first.key) < 0))
					{
						first = defn;
					}
				}
			}
			return first == null ? null : new UserItem(first);
		default:
			return null;
		}
	}
	#endregion

	#region Bundles
	/// <summary>
	/// Starts the download of the media bundle of every item worn whose definition is known.
	/// </summary>
	public void DownloadConfigBundles()
	{
		bool definitionsMissing;
		foreach (BundleKey key in GetConfigBundleKeys(out definitionsMissing))
		{
			BundleManager.Instance.StartDownload(key, RequestType.PCAvatarBundle);
		}
	}

	/// <summary>
	/// True once every bundle of the config is downloaded. progress is the mean download progress
	/// (1 with nothing to download). errorDownloading is set when a download failed, or when an item
	/// is not among the loaded item definitions. While the definitions are still loading the config
	/// is not ready, and downloads of items that became known since are started here.
	/// </summary>
	public bool IsConfigBundlesReady(out float progress, out bool errorDownloading)
	{
		bool definitionsMissing;
		List<BundleKey> keys = GetConfigBundleKeys(out definitionsMissing);
		bool ready = true;
		progress = 0f;
		errorDownloading = false;

		if (definitionsMissing)
		{
			if (ItemManager.Instance.IsReady)
			{
				errorDownloading = true;
			}
			ready = false;
		}

		foreach (BundleKey key in keys)
		{
			if (!BundleManager.Instance.IsAssetDownloadedAndStartIfNeeded(key, RequestType.PCAvatarBundle))
			{
				ready = false;
			}
			if (BundleManager.Instance.HasAssetDownloadFailed(key))
			{
				errorDownloading = true;
			}
			progress += BundleManager.Instance.GetDownloadProgress(key);
		}

		progress = keys.Count == 0 ? (ready ? 1f : 0f) : progress / keys.Count;
		return ready && !errorDownloading;
	}

	/// <summary>
	/// The media bundle keys of the items worn, each once. Items whose definition is not known
	/// have no key; definitionsMissing tells whether there were any.
	/// </summary>
	private List<BundleKey> GetConfigBundleKeys(out bool definitionsMissing)
	{
		List<BundleKey> keys = new List<BundleKey>();
		definitionsMissing = false;
		foreach (UserItem item in itemSlots.Values)
		{
			if (item == null)
			{
				continue;
			}
			if (item.defn == null)
			{
				definitionsMissing = true;
				continue;
			}
			BundleKey key = ItemDefn.CreateMediaBundleKey(item.defn.key, item.defn.IsGendered, gender);
			if (key != null && !keys.Contains(key))
			{
				keys.Add(key);
			}
		}
		return keys;
	}
	#endregion
}
