using UnityEngine;

/// <summary>
/// Curve XML, apart from the rest of GameObjectUtil because it reads AnimationCurve.keys.
/// </summary>
public static partial class GameObjectUtil
{
	/// <summary>
	/// One &lt;kf t v i o&gt; child per key, as XMLNode.TryGetAnimationCurve reads them.
	/// </summary>
	public static XMLNode AnimationCurveToXml(AnimationCurve curve, string name)
	{
		XMLNode node = new XMLNode(name);
		if (curve == null)
		{
			return node;
		}
		foreach (Keyframe key in curve.keys)
		{
			XMLNode kf = new XMLNode("kf");
			kf.SetAttribute("t", Format(key.time));
			kf.SetAttribute("v", Format(key.value));
			kf.SetAttribute("i", Format(key.inTangent));
			kf.SetAttribute("o", Format(key.outTangent));
			node.AddNode(kf);
		}
		return node;
	}
}
