/*
 * Drives the fog audio listener effects (reverb level, cutoff frequency and volume) from the
 * room's fog level. Start hands the clip name to AR_AudioManager and starts a coroutine that waits
 * for the room's fog controller. Update does nothing until both that coroutine and the audio
 * manager's fog effects are ready. Each frame it picks the first setting whose band contains the
 * clamped fog level. A new setting starts a timed transition that adds per-frame slices of the
 * stored differences, then sets the exact target values once targetChangeTime real seconds have
 * passed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tweaks the fog audio effects to match the current fog level.
/// </summary>
public class FogAudioManager : MonoBehaviour {
	/// <summary>
	/// Each entry covers one band of fog levels. List order matters, because the lookup returns the
	/// first entry that matches.
	/// </summary>
	[System.Serializable]
	public class FogAudioEffectSetting {
		[Range(0, 1)] public float minFogLevel;
		[Range(0, 1)] public float maxFogLevel;
		[Range(-10000, 2000)] public float ReverbLevel;
		[Range(0, 22000)] public float CutoffFrequency;
		[Range(0, 1)] public float Volume;
		/// <summary>
		/// CompleteAudioFogEffectChange passes the negation of this flag as the last argument to
		/// SetFogAudioEffects.
		/// </summary>
		public bool DisableOnTransitionCompletion = false;
	}

	[SerializeField]
	private List<FogAudioEffectSetting> fogAudioEffectSettings;
	
	[SerializeField]
	private string fogAudioClip = "SND_General_Fog";
	[SerializeField]
	private float targetChangeTime = 3.0f;
	
	private RoomFogController fogController;
	private bool fogAudioInitialisedForScene;
	
	/// <summary>
	/// The setting being moved toward, or already reached. It stays null until Update first finds a
	/// matching entry.
	/// </summary>
	private FogAudioEffectSetting targetSetting;
	/// <summary>
	/// Full distance from the effect value read when the transition started to the target value.
	/// Each frame applies a share of it.
	/// </summary>
	private float targetReverbLevelDifference;
	private float targetCutoffFrequencyDifference;
	private float targetVolumeDifference;
	/// <summary>
	/// Compared against Time.realtimeSinceStartup, so the end of a transition is judged in unscaled
	/// time.
	/// </summary>
	private float timeChangeStarted;
	private bool fogEffectChangeInProgress;

	private void Start() {
		AR_AudioManager.Instance.SetFogAudioClip(fogAudioClip);
		AR_AudioManager.Instance.InitialiseFogAudioListenerEffects();
		StartCoroutine(InitialiseFogAudioForScene());
	}
	
	private void Update() {
		if (!fogAudioInitialisedForScene) {
			return;
		}
		if (!AR_AudioManager.Instance.FogAudioEffectsInitialised) {
			return;
		}

		if (targetSetting == null) {
			// On the first ready frame the target is applied at once with no transition, so the
			// scene starts at the right effect values.
			targetSetting = GetFogAudioEffectSettingsForFogLevel(GetCurrentFogLevel());
			if (targetSetting == null) {
				// Can't do anything without a target setting.
				return;
			}
			CompleteAudioFogEffectChange();
		}

		// Re-evaluated every frame. A null result, for a level in no band, keeps the current
		// target.
		FogAudioEffectSetting newSetting = GetFogAudioEffectSettingsForFogLevel(GetCurrentFogLevel());
		// This is a reference comparison, so only a different list entry restarts the transition.
		if (newSetting != null && newSetting != targetSetting) {
			targetSetting = newSetting;
			InitiateAudioFogEffectChange();
			Debug.Log("[AUDIO.FOG] New fog audio effect setting initiated.");
		}

		if (fogEffectChangeInProgress) {
			// Example: with targetChangeTime 3 and a start at 10.0 s, the exact target values are
			// set at 13.0 s or later, replacing whatever the per-frame steps reached.
			if (Time.realtimeSinceStartup - timeChangeStarted >= targetChangeTime) {
				CompleteAudioFogEffectChange();
			}
			else {
				UpdateAudioFogEffect();
			}
		}
	}
	
	private IEnumerator InitialiseFogAudioForScene() {
		fogAudioInitialisedForScene = false;
		// The assignment sits inside the condition, so the loop yields each frame until the room's
		// fogController reference tests as non-null.
		while (!(fogController = ExplorableRoomLogic.instance.fogController)) {
			yield return null;
		}
		
		fogAudioInitialisedForScene = true;
	}

	/// <summary>
	/// Returns the fog level, which is a float value 0.0f-1.0f
	/// </summary>
	/// <returns></returns>
	public float GetCurrentFogLevel() {
		// Clamping keeps the level within the 0 to 1 ranges the settings use.
		return Mathf.Clamp01(fogController.fogLevel);
	}

	/// <summary>
	/// Returns the audio effect tweaks associated with the current fog level.
	/// </summary>
	private FogAudioEffectSetting GetFogAudioEffectSettingsForFogLevel(float fogLevel) {
		foreach (FogAudioEffectSetting fogAudioEffectSetting in fogAudioEffectSettings) {
			// maxFogLevel is exclusive unless it equals 1, so a level of exactly 1 still matches
			// the top band. Example: with bands 0–0.5 and 0.5–1, a level of 0.5 fails the first
			// (0.5 > 0.5 is false) and matches the second.
			if (fogAudioEffectSetting.maxFogLevel > fogLevel || fogAudioEffectSetting.maxFogLevel == 1f) {
				if (fogAudioEffectSetting.minFogLevel <= fogLevel) {
					return fogAudioEffectSetting;
				}
			}
		}
		// Returned when no band contains the level, such as for gaps between ranges or an empty
		// list.
		return null;
	}

	private void InitiateAudioFogEffectChange() {
		timeChangeStarted = Time.realtimeSinceStartup;
		
		// Differences are taken from the live values, so a change that interrupts a running
		// transition starts from wherever the effects are now.
		float currentReverbLevel = AR_AudioManager.Instance.GetCurrentFogAudioListenerEffectReverbLevel();
		float currentCutoffFrequency = AR_AudioManager.Instance.GetCurrentFogAudioListenerEffectCutoffFrequency();
		float currentVolume = AR_AudioManager.Instance.GetCurrentFogAudioListenerEffectVolume();
		
		targetReverbLevelDifference = targetSetting.ReverbLevel - currentReverbLevel;
		targetCutoffFrequencyDifference = targetSetting.CutoffFrequency - currentCutoffFrequency;
		targetVolumeDifference = targetSetting.Volume - currentVolume;
		fogEffectChangeInProgress = true;
	}

	private void UpdateAudioFogEffect() {
		// This frame's fraction of the full change, passed to UpdateFogAudioEffects as increments.
		// Example: deltaTime 0.02 with targetChangeTime 3 gives about 0.0067 of each difference
		// per frame.
		float percentage = Time.deltaTime / targetChangeTime;
		float reverbLevelDifference = targetReverbLevelDifference * percentage;
		float cutoffFrequencyDifference = targetCutoffFrequencyDifference * percentage;
		float volumeDifference = targetVolumeDifference * percentage;
		AR_AudioManager.Instance.UpdateFogAudioEffects(reverbLevelDifference, cutoffFrequencyDifference, volumeDifference);
	}

	private void CompleteAudioFogEffectChange() {
		AR_AudioManager.Instance.SetFogAudioEffects(targetSetting.ReverbLevel, targetSetting.CutoffFrequency, targetSetting.Volume, !targetSetting.DisableOnTransitionCompletion);
		fogEffectChangeInProgress = false;
	}

	/// <summary>
	/// Reset the audio fog effect defaults.
	/// </summary>
	private void OnDestroy() {
		// Instance is used only after IsCreated confirms the audio manager still exists.
		if (AR_AudioManager.IsCreated) {
			AR_AudioManager.Instance.ResetFogAudioEffects();
		}
	}
}
