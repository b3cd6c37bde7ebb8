/*
 * Switches a player's footstep sound when it enters or leaves this trigger. Start adds each
 * non-empty configured sound to the sound effects pool. Trigger events find the FootStepHandler
 * for the collider, cache it per collider, and set its FootstepSound to the enter or exit sound. A
 * collider is added to the cache only if it carries a FootStepCollider.
 */
using System.Collections.Generic;
using Requests;
using UnityEngine;

public class FootStepEnterTrigger : MonoBehaviour {

	public string enterFootStepSound = string.Empty;
	public string exitFootStepSound = string.Empty;

	private Dictionary<Collider, FootStepHandler> cachedHandlers = new Dictionary<Collider, FootStepHandler>();

	private void Start() {
		if (enterFootStepSound != string.Empty) {
			AR_AudioManager.Instance.AddToSoundEffectsPool(enterFootStepSound, RequestType.SoundEffectBundleDefault);
		}
		
		if (exitFootStepSound != string.Empty) {
			AR_AudioManager.Instance.AddToSoundEffectsPool(exitFootStepSound, RequestType.SoundEffectBundleDefault);
		}
	}

	private void OnTriggerEnter(Collider other) {
		HandleTrigger(enterFootStepSound, other);
	}

	private void OnTriggerExit(Collider other) {
		HandleTrigger(exitFootStepSound, other);
	}

	private void HandleTrigger(string soundKey, Collider col) {
		if (cachedHandlers.ContainsKey(col)) {
			// A cached handler can test as null once destroyed, so it is looked up again from the
			// collider's parent.
			if (cachedHandlers[col] == null) {
				SetFootStepHandler(col);
			}
			SetFootStepHandlerSound(soundKey, cachedHandlers[col]);
		}
		else {
			// Only way to tell the player collider is from having a FootStepCollider :\
			if (col.GetComponent<FootStepCollider>() != null) {
				SetFootStepHandler(col);
				SetFootStepHandlerSound(soundKey, cachedHandlers[col]);
			}
		}
	}
	
	private void SetFootStepHandler(Collider col) {
		// Searches the collider's parent and its children, since the collider object sits beside
		// the handler under that parent.
		cachedHandlers[col] = col.transform.parent.GetComponentInChildren<FootStepHandler>();
	}

	private void SetFootStepHandlerSound(string soundKey, FootStepHandler handler) {
		// An empty sound key leaves the current footstep sound unchanged.
		if (soundKey != string.Empty && handler != null) {
			handler.FootstepSound = soundKey;
		}
	}
}
