using UnityEngine;

/// <summary>
/// CharacterAnimator puts this on every animated character: the character's animation events
/// name a sound, which is played at the character.
/// </summary>
public class AnimationSoundHandler : MonoBehaviour
{
	public void PlaySound(string soundKey)
	{
		if (string.IsNullOrEmpty(soundKey)) return;

		AR_AudioManager.Instance.PlaySound(soundKey, transform);
	}
}
