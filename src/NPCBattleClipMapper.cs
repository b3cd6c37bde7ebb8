/*
 * Holds a battle idle clip and a list of attack clips, looked up by exact clip name; no match
 * returns null.
 */
using System.Collections.Generic;
using UnityEngine;

public class NPCBattleClipMapper : MonoBehaviour
{
	public AnimationClip battleIdleClip;
	public List<AnimationClip> attackAnimationClips = new List<AnimationClip>();

	public AnimationClip GetClip(string clipName)
	{
		foreach (AnimationClip clip in attackAnimationClips)
		{
			if (clip.name == clipName)
			{
				return clip;
			}
		}

		return null;
	}

}
