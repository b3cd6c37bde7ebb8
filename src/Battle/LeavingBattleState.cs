/*
 * Last battle state: after one frame it leaves the battle room for a destination chosen by the win
 * state and tracks the session length; GetNextState returns null to end the battle logic.
 */
using System.Collections;
using UnityEngine;

namespace Battle
{
    public class LeavingBattleState : BaseBattleLogicState
    {
        public override IEnumerator UpdateCoroutine(BattleLogicContext context)
        {
            yield return null;

            LeaveRoom(context);

            // Track!
            float battleDuration = Time.realtimeSinceStartup - context.StartTime;
            string playerCount = (context.CombatantManager.NumPlayers + "Player");
            // Duration is measured from StartTime, set on joining. For example, joining at 100 s
            // and leaving at 250 s tracks 150 s under "Battle:SessionDuration:<type>:2Player" for
            // two players.
            Log.TrackGA("Battle:SessionDuration:" + context.MobData.TypeKey + ":" + playerCount, battleDuration);
        }

        public override BaseBattleLogicState GetNextState(BattleLogicContext context)
        {
            return null; // End of logic
        }

        private static void LeaveRoom(BattleLogicContext context)
        {
            // A win returns to the previous explorable room; a pending or lost battle goes to the
            // start room; any other value throws.
            switch (context.RoundState.WinState)
            {
                case RoundState.WinStateType.HasWon:
                    Transition.TransitionManager.ReturnToPreviousExplorableRoom();
                    break;

                case RoundState.WinStateType.Pending:
                case RoundState.WinStateType.HasLost:
                    Singleton<GameCore>.Instance.BeginRoomTransition(TransitionRoomMode.GoToStartRoom);
                    break;

                default:
                    throw new System.NotSupportedException();
            }
        }
    }
}
