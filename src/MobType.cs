/*
 * Describes a mob type by key, name, stats and an XML details node, and builds the keys of its
 * icon and media bundles.
 */
using System;
using UnityEngine;

using Bundles;

[Serializable]
public class MobType
{
	public string key;
	public string name;
	
	public float spinnerMultiplier;
	public bool enemyChargeScaling;
	
	public string lootTableKey;

	public int difficulty;
	private XMLNode _config;
	/// <summary>
	/// Created empty on first read, so callers never see null.
	/// </summary>
	public XMLNode config
	{
		get
		{
			if (_config == null)
			{
				_config = new XMLNode("details");
			}
			return _config;
		}
		set { _config = value; }
	}
	
	/// <summary>
	/// Returns null for an empty key; otherwise an item bundle key for the type with the "ICN" tag.
	/// </summary>
	public static BundleKey CreateIconBundleKey(string mobTypeKey)
	{
		if (string.IsNullOrEmpty(mobTypeKey))
		{
			return null;
		}

		return new BundleKey(BundleType.Item, mobTypeKey, "ICN");
	}
	
	public static BundleKey CreateMediaBundleKey(string mobTypeKey)
	{
		if (string.IsNullOrEmpty(mobTypeKey))
		{
			return null;
		}
		
		return new BundleKey(BundleType.Item, mobTypeKey, "MDA");
	}
	
	public XMLNode ToXML()
	{
		XMLNode node = new XMLNode("mob");
		node.SetAttribute("key", key);
		node.SetAttribute("name", name);
		
		// Stats are copied onto the stored details node only if one exists, so an unused config
		// writes no details, and the copy changes that node itself.
		if (_config != null)
		{
			_config.SetAttribute("spinner", spinnerMultiplier.ToString());
			_config.SetAttribute("scaling", enemyChargeScaling.ToString());
			_config.SetAttribute("lootTable", lootTableKey);
			_config.SetAttribute("diff", difficulty.ToString());
			node.AddNode(_config);
		}
		
		return node;
	}
}
