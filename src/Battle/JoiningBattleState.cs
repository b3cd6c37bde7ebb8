/*
 * Loads the battle for the local player: marks the user "init", records the battle-start activity,
 * builds and shows the battle UI, applies render settings and the avatar listener, and syncs round
 * state. It then waits until every user in the battle room has a status room variable. Next it
 * syncs combatants and waits for the local combatant to initialise while advancing
 * LoadingProgress. Finally it calls OnLoaded(true) and records the start time.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using Sfs2X.Entities.Variables;
using Sfs2X.Entities;

namespace Battle
{
    public class JoiningBattleState : BaseBattleLogicState
    {
        /// <summary>
        /// UI creation adds 0.2 to the loading progress; combatant controller initialisation fills
        /// the remaining 0.8 up to 1.
        /// </summary>
        private const float UICreationProgress = 0.2f;
        private const float CombatantLoadingProgress = 1f;

        public override bool IsReady { get { return false; } }

        public override IEnumerator UpdateCoroutine(BattleLogicContext context)
        {
            context.SetUserBattleState("init");
            Singleton<Tracking.TrackingManager>.Instance.OnActivity(Tracking.ActivityType.BattleStart);

            var currLoadingProgress = context.LoadingProgress;
            var enumer = context.CreateUICoroutine();
            // Stepping the enumerator by hand re-yields each value, so the UI coroutine runs
            // inside this one rather than being started separately.
            while (enumer.MoveNext())
            {
                yield return enumer.Current;
            }
            // Adds to the progress held at entry, so 0.1 becomes 0.3; the loop below sets progress
            // absolutely instead.
            context.LoadingProgress = currLoadingProgress + UICreationProgress;

            ShowBattleUIPanel(context);

            Initialise(context);

            context.SyncRoundState();

            // Sync combatants
            Debug.Log("[BATTLE] Initialising combatants");
            // Each pass stops at the first user without a "<name>_status" room variable and yields
            // a frame, so this takes at least one frame even when every user has one.
            var r = true;
            do
            {
                r = true;
                foreach (var u in context.BattleRoom.UserList)
                {
                    var user_status = context.BattleRoom.GetVariable(u.Name + "_status");
                    if (user_status == null)
                    {
                        r = false;
                        break;
                    }
                }
                yield return null;
            } while (r == false);

            context.SyncCombatants(BaseCombatantState.UpdateType.All);
            var waiting = true;
            while (waiting)
            {
                // Yields before checking, and reads Me without a null check, so Me must exist once
                // combatants are synced.
                yield return null;

                if (context.CombatantManager.Me.IsInitialised)
                {
                    waiting = false;
                }

                var controllerInitialisationPercentage = context.CombatantManager.ControllerInitialisationPercentage;
                // Example: half the controllers initialised gives 0.2 + 0.5 × 0.8 = 0.6.
                context.LoadingProgress = UICreationProgress + (controllerInitialisationPercentage * 0.8f);
            }
            context.LoadingProgress = CombatantLoadingProgress;

            context.OnLoaded(true);
            Debug.Log("[BATTLE] Joined room with mob \"" + context.MobData.Name + "\", now ready for battle!");

            // LeavingBattleState measures the session duration from this start time.
            context.StartTime = Time.realtimeSinceStartup;
        }

        public override BaseBattleLogicState GetNextState(BattleLogicContext context)
        {
            // A battle already won or lost on joining goes straight to its result screen.
            switch (context.RoundState.WinState)
            {
                case RoundState.WinStateType.Pending:
                    return new InRoundState();

                case RoundState.WinStateType.HasWon:
                    return new ShowingWinBattleState();

                case RoundState.WinStateType.HasLost:
                    return new ShowingLoseBattleState();
            }

            throw new System.NotImplementedException();
        }

        private static void Initialise(BattleLogicContext context)
        {
            InitialiseRenderSettings();
            context.SetAvatarListener(CreateAvatarListener());
        }

        private static void InitialiseRenderSettings()
        {
            // A missing RenderSettingsDef only logs a warning and the battle continues.
            var renderSettings = Object.FindObjectOfType<RenderSettingsDef>();
            if (renderSettings == null)
            {
                Debug.LogWarning("[BATTLE] No render settings found during initialisation");
                return;
            }

            renderSettings.ApplyRenderSettings();
        }

        private static void ShowBattleUIPanel(BattleLogicContext context)
        {
            context.SetUiPanel(UIGamePanelManager.Instance.Show<UIBattlePanel>());
            Debug.Log("[BATTLE] Showing Battle UI");
        }

        private static AvatarListenerAdjustment CreateAvatarListener()
        {
            // Reuses an existing AvatarListenerAdjustment or creates one, then keeps it attached
            // to the main camera; without a main camera it is returned unattached.
            var toReturn = (Object.FindObjectOfType<AvatarListenerAdjustment>() ?? AvatarListenerAdjustment.Create());

            GameObject mainBattleCamera = Camera.main != null ? Camera.main.gameObject : null;
            if (mainBattleCamera == null)
            {
                Debug.LogError("[BATTLE] Could not find a main battle camera");
            }
            else
            {
                toReturn.KeepAttachedToObject(mainBattleCamera.transform);
            }

            return toReturn;
        }
    }
}
