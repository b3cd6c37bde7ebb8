using UnityEngine;

/// <summary>
/// Swapping clips in an animator whose controller is an AnimatorOverrideController.
/// </summary>
public static class AnimatorExtensions
{
	public class AnimOverrideData
	{
		public AnimationClip newClip;
		public string originalClipName;
		public string stateName;
		public float blendTime;
		public int layer;

		public AnimOverrideData(AnimationClip newClip, string originalClipName, string stateName, float blendTime, int layer)
		{
			this.newClip = newClip;
			this.originalClipName = originalClipName;
			this.stateName = stateName;
			this.blendTime = blendTime;
			this.layer = layer;
		}
	}

	/// <summary>
	/// Puts clip in place of the clip named originalClipName. Does nothing when the controller is
	/// not an override controller.
	/// </summary>
	public static void SwitchOverrideAnimation(this Animator animator, AnimationClip clip, string originalClipName)
	{
		AnimatorOverrideController overrideController = animator.runtimeAnimatorController as AnimatorOverrideController;
		if (overrideController == null)
		{
			return;
		}
		overrideController[originalClipName] = clip;
	}

	/// <summary>
	/// Swaps the clip in, then cross-fades to the state that plays it.
	/// </summary>
	public static void SwitchAndPlayOverrideAnimation(this Animator animator, AnimOverrideData data)
	{
		animator.SwitchOverrideAnimation(data.newClip, data.originalClipName);
		animator.CrossFade(data.stateName, data.blendTime, data.layer);
	}
}
