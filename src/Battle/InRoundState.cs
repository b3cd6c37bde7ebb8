/*
 * The local player's turn within a round. UpdateCoroutine marks the user "inRound", syncs
 * combatants, lets NPCs speak and starts the round timer, then waits for OnMoveSelected or the
 * timer to fill moveData. A spinner move also waits for the spinner's close callback to supply the
 * action type. The move is then sent to the server, and FinishTurnCoroutine waits until
 * OnReceivedEndRoundResults sets hasFinishedRound or a network check fails. The boolean flags are
 * shared between the coroutine, UI callbacks and server callbacks. GetNextState tears down the
 * round UI and always moves to EndingRoundState.
 */
using System.Collections;
using System.Linq;
using static Battle.SpinnerData;
using Item;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Battle
{
    public class InRoundState : BaseBattleLogicState
    {
        /// <summary>
        /// Set only by a valid selection in OnMoveSelected; the spinner is shown only when this is
        /// a SpinnerMoveDefn.
        /// </summary>
        private BaseMoveDefn chosenMove;

        /// <summary>
        /// Request sent to the server; it is replaced by an empty move with target -1 on timeout,
        /// on an invalid selection and when the player cannot move.
        /// </summary>
        private BattleMoveRequestData moveData;

        /// <summary>
        /// These flags are written by the timer, spinner and server callbacks and polled once per
        /// frame by the coroutines.
        /// </summary>
        private bool hasChosenMove;
        private bool hasFinishedRound;
        private bool hasNoNetwork;
        private bool waitingForAction;
        private bool timeUp;
        /// <summary>
        /// Cleared when the spinner closes and exposed through CanScaleEnemyHealth.
        /// </summary>
        private bool canScaleEnemyHealth = true;

        public InRoundState()
        {
            hasFinishedRound = false;
            hasNoNetwork = false;
            // Starts true and is cleared only by the spinner's close callback or the timer.
            waitingForAction = true;
            timeUp = false;
        }

        public override bool CanScaleEnemyHealth { get { return canScaleEnemyHealth; } }

        public override bool CanShowPlayerEnterOrExit { get { return true; } }
        public override bool CanShowHelpSignal { get { return true; } }

        public override bool EndedWithNoNetwork { get { return hasNoNetwork; } }

        public override IEnumerator UpdateCoroutine(BattleLogicContext context)
        {
            // Paired with "done", which OnMoveProcessed sets once the server has processed the
            // move.
            context.SetUserBattleState("inRound");

            context.SyncCombatants(BaseCombatantState.UpdateType.All);
            yield return new WaitForSeconds(1f);

            MakeNpcsSpeak(context);

            context.UiPanel.EnableHelpUi(true);

            // Seconds left are the server round end time minus GameCore's current time; a round
            // ending 20 seconds from now gives a 20 second timer.
            var secondsLeftInRound = (float)(context.RoundState.RoundEndTime - Singleton<GameCore>.Instance.CurrentTime).TotalSeconds;
            var endTime = Time.realtimeSinceStartup + secondsLeftInRound;

            var timeoutTime = endTime + 7f;

            // Timeout battle
            context.UiPanel.ShowTimerUi(secondsLeftInRound, () =>
            {
                // On expiry with no move chosen, or with the spinner still open, the move becomes
                // an empty one. The flags are set so that both wait loops below exit and the
                // spinner result is not applied.
                if (!hasChosenMove || waitingForAction)
                {
                    moveData = new BattleMoveRequestData(context.RoundState.CurrentRoundId, -1, null, string.Empty);
                    hasChosenMove = true;
                    waitingForAction = false;
                    timeUp = true;
                }
            });

            while(context.CombatantManager.Me == null)
            {
                yield return null;
            }

            if (context.CombatantManager.Me != null && context.CombatantManager.Me.CanMove())
            {
                ShowMoveUi(true);
                Singleton<BattleRoomLogic>.Instance.StateChange("TurnStart");
                // Waits for a valid selection or the timer; if end-of-round results arrive first,
                // the coroutine ends without sending any move.
                while (!hasChosenMove)
                {
                    if (hasFinishedRound)
                    {
                        // End round, don't take any more actions
                        yield break;
                    }

                    yield return null;
                }

                context.UiPanel.HideChatPanel();

                // Stays null when no spinner is shown.
                var actionType = default(string);
                // ShowSpinner returns false for a non-spinner move or missing move data, so the
                // spinner wait is skipped entirely.
                if (ShowSpinner(context, (aT) =>
                    {
                        waitingForAction = false;
                        actionType = aT;
                        canScaleEnemyHealth = false;

                        Singleton<BattleRoomLogic>.Instance.StateChange("SpinnerClose");
                    }))
                {
                    Singleton<BattleRoomLogic>.Instance.StateChange("SpinnerShow");

                    // Exits when the spinner closes or the timer expires; end-of-round results
                    // abort the turn.
                    while (waitingForAction)
                    {
                        if (hasFinishedRound)
                        {
                            // End round, don't take any more actions
                            yield break;
                        }

                        yield return null;
                    }
                }

                // Hide the timer UI
                context.UiPanel.HideTimerUi();

                // After a timeout, moveData is already the empty move, so the spinner's action
                // type is not written onto it.
                if (!timeUp)
                {
                    // Assign spinner hit/miss
                    moveData.SetActionType(actionType);
                }

                // Track move
                string targetKey;
                // Falls back to "Null" when the target id maps to no NPC key.
                if (!context.CombatantManager.TryFindNpcKey(moveData.TargetCombatantId, out targetKey))
                {
                    targetKey = "Null";
                }
                // Builds analytics keys such as "Battle:Move:<weapon>:<move>:<action type>".
                Log.TrackGA("Battle:Move:" + moveData.WeaponKey + ":" + moveData.MoveKey + ":" + moveData.ActionType);
                Log.TrackGA("Battle:MoveTarget:" +moveData.WeaponKey + ":" +moveData.MoveKey + ":" +targetKey);

                SendMove(context);

            }

            else // Player cannot move, they have no health
            {
                if (context.CombatantManager.Me == null)
                {
                    UnityEngine.Debug.LogError("[BATTLE.INROUNDSTATE] I don't exist");
                }
                // Send empty move
                moveData = new BattleMoveRequestData(context.RoundState.CurrentRoundId, -1, null, string.Empty);
                // An empty move is still sent so the server receives a move for this round.
                SendMove(context);
            }

            yield return context.MonoBehaviour.StartCoroutine(FinishTurnCoroutine(context));
        }

        public override BaseBattleLogicState GetNextState(BattleLogicContext context)
        {
            context.UiPanel.HideTimerUi();
            context.UiPanel.EnableHelpUi(false);

            // Stop taking turn
            ShowMoveUi(false);
            // Runs whether the round ended normally, by timeout or early, so every piece of turn
            // UI is hidden.
            HideSpinner(context);

            return new EndingRoundState();
        }

        public override void OnMoveSelected(BattleLogicContext context, BaseMoveDefn move, ItemDefn item, CombatantViewController target)
        {
            base.OnMoveSelected(context, move, item, target);

            // Check input is valid
            if ((move == null) ||
                (item == null) ||
                (target == null))
            {
                // Send empty move
                moveData = new BattleMoveRequestData(context.RoundState.CurrentRoundId, -1, null, null);
                // hasChosenMove stays false, so the coroutine keeps waiting for a valid pick or
                // the timer.
                return;
            }

            var me = context.CombatantManager.Me;
            // The client-side attack and weapon switch happen only when the local combatant
            // exists; the move is recorded either way.
            if (me)
            {
                // Play out on client
                Singleton<BattleRoomLogic>.Instance.StateChange("PlayerAttacks");
                me.UpdatePcHeldWeaponByItem(item);
            }

            moveData = new BattleMoveRequestData(context.RoundState.CurrentRoundId, target.Id, move, item.key);
            chosenMove = move;
            // Releases the wait loop in UpdateCoroutine.
            hasChosenMove = true;
        }

        public override void OnReceivedPcMoveResults(BattleLogicContext context, Sfs2X.Entities.User user, Sfs2X.Entities.Data.ISFSObject result)
        {
            base.OnReceivedPcMoveResults(context, user, result);

            // Passes each player's move result to the context so it is played out.
            context.PlayOutUserTurn(user, result);
        }

        public override void OnReceivedEndRoundResults()
        {
            UnityEngine.Debug.Log("[BATTLE] Received end of round results");
            base.OnReceivedEndRoundResults();
            // Ends whichever wait loop in this state is running.
            hasFinishedRound = true;
        }

        public override void OnAetherHeal(BattleLogicContext context)
        {
            base.OnAetherHeal(context);

            var aethasiansHealed = context.SyncForAetherHeal();
            if (aethasiansHealed == null || aethasiansHealed.Count <= 0)
            {
                return;
            }
        }

        /// <summary>
        /// Started from the server's reply to SendMove; waits until all turn animations finish,
        /// then syncs NPC health and marks the user "done".
        /// </summary>
        private IEnumerator OnMoveProcessed(BattleLogicContext context)
        {
            while (context.CombatantManager.NumCombatantsTakingTurn > 0)
            {
                yield return null;
            }

            UnityEngine.Debug.Log("Update npc health after animation");
            context.SyncNpcs(BaseCombatantState.UpdateType.All);
            context.SetUserBattleState("done");
        }

        private static void MakeNpcsSpeak(BattleLogicContext context)
        {
            // Each NPC gets its line for the current round id; NPCs with no controller stay
            // silent.
            context.CombatantManager.ForEachNpcState(s =>
            {
                var speech = s.GetSpeech(context.RoundState.CurrentRoundId);

                CombatantViewController npcController;
                if (context.CombatantManager.TryFindController(s, out npcController))
                {
                    npcController.Speak(speech, true, DialogOptions.Originator.npc);
                }
            });
        }

        private bool ShowSpinner(BattleLogicContext context, System.Action<string> onHide)
        {
            // chosenMove is still null when the timer expired before any valid pick, so no spinner
            // is shown.
            if (moveData == null || chosenMove == null)
            {
                return false;
            }

            var spinnerMove = chosenMove as SpinnerMoveDefn;
            if (spinnerMove == null)
            {
                return false;
            }

            var data = spinnerMove.ToSpinnerData();
            // Speed is scaled by the mob multiplier. Each active status effect on the local player
            // then transforms the data in turn, each receiving the previous result;
            // ConfusedStatusEffect adds miss chance here.
            data.MultiplySpinnerSpeed(context.RoundState.MobSpinnerMultiplier);            

            foreach (var effect in context.CombatantManager.MyState.ActiveStatusEffects)
            {
                data = effect.OnPreProcessSpinner(data);
            }

            // onHide receives the action type string that UpdateCoroutine stores.
            context.UiPanel.Spinner.Show(data, onHide);

            return true;
        }

        private void HideSpinner(BattleLogicContext context)
        {
            context.UiPanel.Spinner.Hide();
        }

        private void ShowMoveUi(bool show)
        {
            if (show)
            {
                UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride(false);
                UIGamePanelManager.Instance.TheHUD.ShowElement(HUDElement.InventoryBar);
            }
            else
            {
                UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride(true);
                UIGamePanelManager.Instance.TheHUD.HideElement(HUDElement.InventoryBar);
            }
        }

        /// <summary>
        /// The server reply starts OnMoveProcessed; the reply contents are not read.
        /// </summary>
        private void SendMove(BattleLogicContext context)
        {
            // Send move to server
            TAExtensionRequestUtility.SelectBattleMove(
                context.SmartFox, 
                (results) => context.MonoBehaviour.StartCoroutine(OnMoveProcessed(context)),
                context.BattleRoom,
                moveData);

            // Tell the world about it
            Log.TrackInfo("Battle", "Sent battle move { " + moveData + " }, waiting for results");
        }

        /// <summary>
        /// Polls network availability about once per second until the round ends. A negative answer
        /// sets hasNoNetwork, reported through EndedWithNoNetwork, and stops the wait.
        /// </summary>
        private IEnumerator FinishTurnCoroutine(BattleLogicContext context)
        {
            ShowMoveUi(false);

            UIGamePanelManager.Instance.TheHUD.ShowFeedback("Waiting for players to finish...");

            while (!hasFinishedRound)
            {
                bool? hasNetwork = null;
                Singleton<GameCore>.Instance.CheckNetworkAvailability(r => hasNetwork = r);
                // The availability check answers through a callback, so this waits frame by frame
                // for it.
                while (!hasNetwork.HasValue)
                {
                    if (hasFinishedRound)
                    {
                        // End round, don't take any more actions
                        yield break;
                    }

                    yield return null;
                }

                if (!hasNetwork.Value)
                {
                    hasNoNetwork = true;
                    break;
                }

                yield return new WaitForSeconds(1f);
            }
        }
    }
}
