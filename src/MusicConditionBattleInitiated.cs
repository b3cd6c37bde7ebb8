/*
 * Starts its playlist whenever the explorable room raises onBattle. It subscribes only after the
 * room reports ready, and only then marks itself initialised.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Music condition that triggers when battle or minigame is initiated.
/// </summary>
public class MusicConditionBattleInitiated : MusicCondition {

	protected override void Initialise() {
		StartCoroutine(WaitForExplorableRoom());
	}

	private IEnumerator WaitForExplorableRoom() {
		while (ExplorableRoomLogic.instance == null || 
		       !ExplorableRoomLogic.instance.IsReady) {
			yield return 0;
		}
		
		yield return 0;
		
		ExplorableRoomLogic.instance.onBattle += BattleInitiated;
		// Initialised is set only after subscribing, so anything waiting on it sees the handler
		// already attached.
		base.Initialise();
	}

	private void BattleInitiated() {
		TriggerConditionMet();
	}

	private void OnDestroy() {
		// Unsubscribes only while the room instance still exists.
		if (ExplorableRoomLogic.instance) {
			ExplorableRoomLogic.instance.onBattle -= BattleInitiated;
		}
	}
}
