using UnityEngine;

/// <summary>
/// Enables the specified audio filter on the roommusicaudiosource when this script is activated.
/// </summary>
public class MusicFilterTrigger : MonoBehaviour {

	[SerializeField] private AR_AudioManager.MusicFilterType filterType;
	public bool switchOffOnDisable = true;
	
	private void OnEnable() {
		// When switchOffOnDisable is false, the filter stays on after this is disabled.
		AR_AudioManager.Instance.ActivateFilterOnRoomMusicAudioSource(true, filterType);
	}

	private void OnDisable() {
		// Skipped when the audio manager no longer exists.
		if (AR_AudioManager.IsCreated && switchOffOnDisable) {
			AR_AudioManager.Instance.ActivateFilterOnRoomMusicAudioSource(false, filterType);
		}
	}
}
