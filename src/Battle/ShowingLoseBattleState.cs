/*
 * Handles a lost battle: records the loss in analytics and activity tracking, then updates the mob
 * with UpdateProp(false) inside a "BattleLose" user transaction. It disables chat and waits one
 * second. It then shows the lose panel and waits until the panel stack is empty before moving to
 * LeavingBattleState.
 */
using System.Collections;
using UnityEngine;

namespace Battle
{
    public class ShowingLoseBattleState : BaseBattleLogicState
    {
        private bool isShowingUi;

        public override IEnumerator UpdateCoroutine(BattleLogicContext context)
        {
            string eventName = "BattleLose";
            Plist param = new Plist();
            param.Add("key", context.MobData.TypeKey);
            param.Add("players", context.CombatantManager.NumPlayers);
            Log.TrackEvent(eventName, param);

            string playerCount = (context.CombatantManager.NumPlayers + "Player");
            Log.TrackGA("Battle:Lose:" + context.MobData.TypeKey + ":" + playerCount);

            Singleton<Tracking.TrackingManager>.Instance.OnActivity(Tracking.ActivityType.BattleLose);
            // Start and End use the same "BattleLose" name and bracket only the mob update.
            Singleton<Requests.RequestManager>.Instance.UserTransactionStack.Start(context.SmartFox, "BattleLose");

            context.MobData.UpdateProp(false);
            Singleton<Requests.RequestManager>.Instance.UserTransactionStack.End("BattleLose");

            // Stop chat
            context.UiPanel.EnableChat(false, true);

            yield return new WaitForSeconds(1f);

            yield return context.MonoBehaviour.StartCoroutine(ShowLoseUiCoroutine());
        }

        public override BaseBattleLogicState GetNextState(BattleLogicContext context)
        {
            return new LeavingBattleState();
        }

        private IEnumerator ShowLoseUiCoroutine()
        {
            isShowingUi = true;

            UIGamePanelManager.Instance.HideHUD();
            UIGamePanelManager.Instance.Show<UIBattleLosePanel>(true);

            // The panel manager clears isShowingUi once the panel stack is empty; the loop below
            // polls it every frame.
            UIGamePanelManager.Instance.ExecuteWhenStackIsEmpty(() => isShowingUi = false);

            while (isShowingUi)
            {
                yield return null;
            }
        }
    }
}
