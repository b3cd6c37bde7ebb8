/*
 * Starts its playlist when the battle enters the state picked in the state field, and stops it
 * when the battle leaves that state. It waits for BattleRoomLogic to exist, subscribes to its
 * state enter and exit events, and then marks itself initialised.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Music condition triggered on battles states.
/// </summary>
public class MusicConditionBattleState : MusicCondition {
	public enum BattleState {
		Win,
		Lose,
		Leaving
	}

	public BattleState state;

	protected override void Initialise() {
		StartCoroutine(WaitForBattleLogic());
	}

	private IEnumerator WaitForBattleLogic() {
		while (!Battle.BattleRoomLogic.IsCreated) {
			yield return 0;
		}
		
		Battle.BattleRoomLogic.Instance.OnBattleStateEnter += BattleStateEnter;
		Battle.BattleRoomLogic.Instance.OnBattleStateExit += BattleStateExit;
		base.Initialise();
	}

	public void BattleStateEnter(Type stateType) {
		if (MatchesBattleState(stateType)) {
			TriggerConditionMet();
		}
	}
	
	/// <summary>
	/// The stop goes through TriggerConditionFail, so it has no effect when canFail is false.
	/// </summary>
	public void BattleStateExit(Type stateType) {
		if (MatchesBattleState(stateType)) {
			TriggerConditionFail();
		}
	}

	/// <summary>
	/// Only three state types can match. Example: with state Lose, ShowingWinBattleState returns
	/// false, and any other type always returns false.
	/// </summary>
	private bool MatchesBattleState(Type stateType) {
		bool stateMatches = false;
		if (stateType == typeof(Battle.ShowingWinBattleState)) {
			if (state == BattleState.Win) {
				stateMatches = true;
			}
		}
		else if (stateType == typeof(Battle.ShowingLoseBattleState)) {
			if (state == BattleState.Lose) {
				stateMatches = true;
			}
		}
		else if (stateType == typeof(Battle.LeavingBattleState)) {
			if (state == BattleState.Leaving) {
				stateMatches = true;
			}
		}
		return stateMatches;
	}

	private void OnDestroy() {
		// Handlers are removed only while BattleRoomLogic still exists.
		if (Battle.BattleRoomLogic.IsCreated) {
			Battle.BattleRoomLogic.Instance.OnBattleStateEnter -= BattleStateEnter;
			Battle.BattleRoomLogic.Instance.OnBattleStateExit -= BattleStateExit;
		}
	}
}
