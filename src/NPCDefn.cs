using Bundles;

/// <summary>
/// NPC definition helpers. An NPC's rig lives in an NPC bundle with the media subtype.
/// </summary>
public class NPCDefn
{
	private const string MediaBundleKeySubtype = "MDA";

	/// <summary>
	/// Returns null for a null or empty key.
	/// </summary>
	public static BundleKey CreateMediaBundleKey(string npcKey)
	{
		if (string.IsNullOrEmpty(npcKey))
		{
			return null;
		}

		return new BundleKey(BundleType.NPC, npcKey, MediaBundleKeySubtype);
	}
}
