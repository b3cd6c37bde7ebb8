/*
 * First battle state: logs the mob and waits while isInitialising is set. It then either reports
 * failure through OnLoaded(false) and moves to ErrorBattleState, or moves to JoiningBattleState.
 * IsReady stays false throughout.
 */
using System.Collections;
using UnityEngine;

namespace Battle
{
    public class InitialisingBattleState : BaseBattleLogicState
    {
        private bool isOk;
        private bool isInitialising;

        public InitialisingBattleState(BattleLogicContext context)
        {
            // The constructor starts with isInitialising false and isOk true, so the success path
            // is taken unless these are changed.
            isInitialising = false;
            isOk = true;
            Debug.Log("[BATTLE] Initialiasing battle with mob \"" + context.MobData.Key + "\"");
        }

        public override bool IsReady { get { return false; } }

        public override IEnumerator UpdateCoroutine(BattleLogicContext context)
        {
            while (isInitialising)
            {
                yield return null;
            }

            if (!isOk)
            {
                context.OnLoaded(false);
                Debug.LogError("[BATTLE] Server could not initialise battle with mob \"" + context.MobData.Key + "\"");
            }
            else
            {
                Debug.Log("[BATTLE] Server initialised battle with mob \"" + context.MobData.Key + "\"");
            }
        }

        public override BaseBattleLogicState GetNextState(BattleLogicContext context)
        {
            // Failure has already been reported to the context in UpdateCoroutine before this
            // hands over to the error state.
            if (!isOk)
            {
                return new ErrorBattleState();
            }

            return new JoiningBattleState();
        }
    }
}
