/*
 * Battle state for a battle that cannot be entered: it builds the battle UI, waits until GameCore
 * reports Ready, then logs and shows an UnenterableBattle notification. It holds until the player
 * closes that notification, then moves to LeavingBattleState.
 */
using System.Collections;
using UnityEngine;

namespace Battle
{
    public class ErrorBattleState : BaseBattleLogicState
    {
        public override IEnumerator UpdateCoroutine(BattleLogicContext context)
        {
            yield return context.MonoBehaviour.StartCoroutine(context.CreateUICoroutine());

            // Set by the notification's callback and polled once per frame below, so the coroutine
            // ends only after that callback runs.
            bool finished = false;

            while (Singleton<GameCore>.Instance.Status != GameStatus.Ready)
            {
                yield return null;
            }

            var message = AetherlightMessage.UnenterableBattle;
            Debug.LogError(string.Concat("[", GetType().Name, "] Showing message: ", message.ToMessage()));
            UIGamePanelManager.Instance.Show<GenericNotificationPanel>()
                              .Populate(message, () => { finished = true; });

            while (!finished)
            {
                yield return null;
            }
        }

        public override BaseBattleLogicState GetNextState(BattleLogicContext context)
        {
            return new LeavingBattleState();
        }
    }
}
