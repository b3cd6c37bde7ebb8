using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Starts and stops procedural audio play when the fog level enters or leaves the given range.
/// </summary>
[RequireComponent(typeof(AudioPlayProcedural))]
public class FogAudioTriggerProc : MonoBehaviour {

	public float minFog;
	public float maxFog = 1;
	[SerializeField] private bool cutOffCurrentlyPlayingSoundsOnStop;

	/// <summary>
	/// Whether the object has entered the fog trigger zone.
	/// </summary>
	private bool enteredFogRange;

	/// <summary>
	/// Whether the fog controller has been found, so the fog level can be checked on enable.
	/// </summary>
	private bool readyToPlay;

	private AudioPlayProcedural audioPlayProcedural;


	private void Awake() {
		audioPlayProcedural = GetComponent<AudioPlayProcedural>();
	}

	private void Start() {
		StartCoroutine(WaitForFog());
	}

	private IEnumerator WaitForFog() {
		// Waits until the room is ready and has a fog controller, then waits one more frame before
		// subscribing.
		while (ExplorableRoomLogic.instance == null || !ExplorableRoomLogic.instance.IsReady || ExplorableRoomLogic.instance.fogController == null) {
			yield return 0;
		}
		yield return 0;

		ExplorableRoomLogic.instance.fogController.onFoglevelChange += FoglevelChanged;
		// Applies the current level at once, so a level already in range starts play without
		// waiting for a change.
		FoglevelChanged(ExplorableRoomLogic.instance.fogController.fogLevel);
		readyToPlay = true;
	}

	private void FoglevelChanged(float newFogLevel) {
		// Both bounds are inclusive.
		if (newFogLevel >= minFog && newFogLevel <= maxFog) {
			// enteredFogRange allows only one start per entry into the range and one stop per
			// exit.
			if (!enteredFogRange) {
				TriggerStartPlaying();
				enteredFogRange = true;
			}
		}
		else if (enteredFogRange) {
			TriggerStopPlaying();
			enteredFogRange = false;
		}
	}

	private void TriggerStartPlaying() {
		audioPlayProcedural.StartPlaying();
	}

	private void TriggerStopPlaying() {
		audioPlayProcedural.StopPlaying(cutOffCurrentlyPlayingSoundsOnStop);
	}

	private void OnEnable() {
		// Before WaitForFog finishes there is no subscription yet. A re-enable then re-checks the
		// level, because OnDisable stopped play.
		if (readyToPlay) {
			FoglevelChanged(ExplorableRoomLogic.instance.fogController.fogLevel);
		}
	}

	private void OnDisable() {
		// Only stops when the audio manager still exists. The flag is cleared so the next enable
		// can start play again.
		if (AR_AudioManager.IsCreated) {
			TriggerStopPlaying();
			enteredFogRange = false;
		}
	}

	private void OnDestroy() {
		if (ExplorableRoomLogic.instance) {
			ExplorableRoomLogic.instance.fogController.onFoglevelChange -= FoglevelChanged;
		}
	}
}
