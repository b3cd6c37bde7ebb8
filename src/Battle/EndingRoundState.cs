/*
 * Battle state that plays out the NPCs' turns after the players have moved: allied NPCs go first,
 * and only when there are any, then enemies. Each group is followed by a per-frame wait until no
 * combatant is still taking a turn. GetNextState then syncs the round state and picks the next
 * state from the win state, looping back to InRoundState while the battle is pending.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Battle
{
    public class EndingRoundState : BaseBattleLogicState
    {
        public override bool CanShowHelpSignal { get { return true; } }

        public override IEnumerator UpdateCoroutine(BattleLogicContext context)
        {
            // Make npcs do their moves
            if (context.CombatantManager.NumAllyNpcs > 0)
            {
                UIGamePanelManager.Instance.TheHUD.ShowFeedback("Waiting for Aethasians to move...");

                context.PlayOutNpcTurns(BattleLogicContext.NpcFilter.AlliesOnly);
                while (WaitingForCombatants(context))
                {
                    yield return null;
                }
            }

            UIGamePanelManager.Instance.TheHUD.ShowFeedback("Enemies preparing to attack! Take cover!");

            // Enemy turns start only after the ally wait loop has drained, so the two groups never
            // act at once.
            context.PlayOutNpcTurns(BattleLogicContext.NpcFilter.EnemiesOnly);
            while (WaitingForCombatants(context))
            {
                yield return null;
            }
        }

        public override BaseBattleLogicState GetNextState(BattleLogicContext context)
        {
            // Clears the feedback text set during the coroutine.
            UIGamePanelManager.Instance.TheHUD.ShowFeedback(null);

            // Stop taking turn
            context.SyncRoundState();
            // The sync must come first so that WinState reflects the round that just ended.
            switch (context.RoundState.WinState)
            {
                case RoundState.WinStateType.Pending:
                    return new InRoundState();

                case RoundState.WinStateType.HasWon:
                    return new ShowingWinBattleState();

                case RoundState.WinStateType.HasLost:
                    return new ShowingLoseBattleState();
            }

            // Reached only for a WinState value outside the three handled cases.
            throw new NotImplementedException();
        }

        /// <summary>
        /// True while at least one combatant is still counted as taking its turn.
        /// </summary>
        private static bool WaitingForCombatants(BattleLogicContext context)
        {
            return context.CombatantManager.NumCombatantsTakingTurn > 0;
        }
    }
}
