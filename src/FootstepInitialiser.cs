/*
 * At start, adds the given sound to the pool as a critical sound effect and makes it the default
 * footstep sound.
 */
using Requests;
using UnityEngine;

public class FootstepInitialiser : MonoBehaviour {

	public string newFootStepSound = string.Empty;
	
	private void Start() {
		AR_AudioManager.Instance.AddToSoundEffectsPool(newFootStepSound, Requests.RequestType.SoundEffectBundleCritical);
		AR_AudioManager.Instance.SetDefaultFootstepSound(newFootStepSound);
	}

}
