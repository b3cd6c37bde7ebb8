using UnityEngine;

/// <summary>
/// An animation clip packed as a bundle asset of its own (a battle move's avatar animation).
/// </summary>
public class AnimationClipAsset : ScriptableObject
{
	public AnimationClip animationClip;
}
