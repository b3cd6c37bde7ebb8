/*
 * Holds one sound cue for a battle visual timeline, with a display name, a time, an optional sound
 * bundle key and a spawn point. It converts to and from an XML node named sfx, using the
 * attributes n, t and bk and a child ssp node.
 */
using System.Collections.Generic;
using Bundles;
using UnityEngine;

namespace Battle
{
	[System.Serializable]
	public class SoundEvent : IVisualEvent
	{
		public const string NodeName = "sfx";

		[SerializeField]
		private float time;
		[SerializeField]
		private string friendlyName = "Unnamed";

		public BundleKey soundBundleKey;
		public EffectPoint spawnSoundPoint;

		public string FriendlyName { get { return friendlyName; } set { friendlyName = value; } }
		public float Time { get { return time; } set { time = value; } }
		public string ShortName  { get { return "SFX"; } }

		public List<BundleKey> ReferencedBundles
		{
			get
			{
				// Returns null, not an empty list, when no bundle key is set.
				if (soundBundleKey != null)
				{
					return new List<BundleKey>() { soundBundleKey };
				}
				return null;
			}
		}

		public static SoundEvent FromXml(XMLNode node)
		{
			// Any other element name yields null rather than an event.
			if (node.ElementName != NodeName)
			{
				return null;
			}

			SoundEvent returnSoundEvent = new SoundEvent();
			returnSoundEvent.FriendlyName = node.GetAttribute("n");
			node.TryGetAttributeValue("t", out returnSoundEvent.time);
			returnSoundEvent.soundBundleKey = BundleKey.FromSerializableString(node.GetAttribute("bk"));
			returnSoundEvent.spawnSoundPoint = EffectPoint.FromXml(node.GetFirstNodeOfType("ssp"));

			return returnSoundEvent;
		}

		public XMLNode ToXml()
		{
			XMLNode returnNode = new XMLNode(NodeName);
			returnNode.SetAttribute("n", FriendlyName);
			// Time uses float ToString, which follows the current culture's number format.
			returnNode.SetAttribute("t", Time.ToString());
			// Requires spawnSoundPoint to be set, because it is dereferenced here; a missing
			// soundBundleKey leaves bk out.
			if (soundBundleKey != null)
				returnNode.SetAttribute("bk", soundBundleKey.ToSerializableString());
			returnNode.AddNode(spawnSoundPoint.ToXML("ssp"));

			return returnNode;
		}
	}
}
