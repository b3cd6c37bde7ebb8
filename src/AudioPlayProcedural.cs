using System.Collections;
using UnityEngine;

/// <summary>
/// Plays sounds picked at random from a list, with a random pause between them, while playing is on
/// (for example ambience that a fog range or a cutscene starts and stops).
/// </summary>
public class AudioPlayProcedural : MonoBehaviour {

	public string[] soundKeys;
	public float minTimeBetweenSounds = 2f;
	public float maxTimeBetweenSounds = 6f;
	public float volume = 1f;

	private bool isPlaying;
	private string lastSoundKey;

	public void StartPlaying() {
		if (isPlaying || soundKeys == null || soundKeys.Length == 0) {
			return;
		}
		isPlaying = true;
		StartCoroutine("PlayCoroutine");
	}

	/// <summary>
	/// No new sounds start; with cutOffCurrentlyPlaying the sound now playing stops too, otherwise
	/// it plays to its end.
	/// </summary>
	public void StopPlaying(bool cutOffCurrentlyPlaying) {
		if (isPlaying) {
			StopCoroutine("PlayCoroutine");
			isPlaying = false;
		}
		if (cutOffCurrentlyPlaying && !string.IsNullOrEmpty(lastSoundKey) && AR_AudioManager.IsCreated) {
			AR_AudioManager.Instance.StopSoundOnTransform(lastSoundKey, transform);
		}
	}

	private IEnumerator PlayCoroutine() {
		while (true) {
			yield return new WaitForSeconds(Random.Range(minTimeBetweenSounds, maxTimeBetweenSounds));
			lastSoundKey = soundKeys[Random.Range(0, soundKeys.Length)];
			AR_AudioManager.Instance.RequestAndPlaySound(lastSoundKey, transform, volume);
		}
	}

	private void OnDisable() {
		// Unity ends the coroutine when the object is disabled.
		isPlaying = false;
	}
}
