/*
 * Plays its playlist while the room's fog level lies within minFog to maxFog, both ends included.
 * Once the room and its fog controller are ready, it subscribes to fog level changes and checks
 * the current level at once, so a level already in range triggers straight away.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Music condition triggered on fog level.
/// </summary>
public class MusicConditionFogLevel : MusicCondition {
	public float minFog;
	public float maxFog = 1;

	/// <summary>
	/// Whether the object has entered the fog trigger zone.
	/// </summary>
	private bool enteredFogRange;

	protected override void Initialise() {
		StartCoroutine(WaitForFog());
	}

	private IEnumerator WaitForFog() {
		while (ExplorableRoomLogic.instance == null || 
		       !ExplorableRoomLogic.instance.IsReady ||
		       ExplorableRoomLogic.instance.fogController == null) {
			yield return 0;
		}
		
		yield return 0;
		
		ExplorableRoomLogic.instance.fogController.onFoglevelChange += FoglevelChanged;
		FoglevelChanged(ExplorableRoomLogic.instance.fogController.fogLevel);
		base.Initialise();
	}

	public void FoglevelChanged(float newFogLevel) {
		// enteredFogRange makes the triggers fire only on crossings. Example: with a range of 0.2
		// to 0.6, levels 0.3 then 0.4 trigger once, and a later 0.7 fails once.
		if (newFogLevel >= minFog && newFogLevel <= maxFog) {
			if (!enteredFogRange) {
				TriggerConditionMet();
				enteredFogRange = true;
			}
		}
		else if (enteredFogRange) {
			TriggerConditionFail();
			enteredFogRange = false;
		}
	}

	private void OnDestroy() {
		if (ExplorableRoomLogic.instance) {
			// The room's fogController is used here without a null check.
			ExplorableRoomLogic.instance.fogController.onFoglevelChange -= FoglevelChanged;
		}
	}
}
