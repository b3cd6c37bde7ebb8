using UnityEngine;

/// <summary>
/// CharacterAnimator puts this on every animated character: the character's animation events
/// name a sound (the event's string), which is played at the character.
/// </summary>
public class AnimationSoundHandler : MonoBehaviour
{
	public void PlaySound(AnimationEvent evt)
	{
		if (evt == null || string.IsNullOrEmpty(evt.stringParameter)) return;

		AR_AudioManager.Instance.PlaySound(evt.stringParameter, transform);
	}
}
