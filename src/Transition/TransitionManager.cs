/*
 * Runs every room change as one fullscreen loading sequence that survives scene loads. Static
 * entry points create a persistent manager from a Resources prefab, choose a progress or a simple
 * loading UI depending on whether the target bundle is cached, and start LoadCoroutine. That
 * coroutine chains the fade-in and lock, the server room change, the unload of the current scene
 * and bundles, the load of the next room through the transition's own coroutine, and the fade-out,
 * unlock and destroy. Failures in the change or load stages stop the chain and hand control to
 * OnErrorCoroutine, which offers reconnect or quit. Static state records whether a transition is
 * running and which explorable room to return to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Battle;
using Bundles;
using Map;
using Requests;

namespace Transition
{
	public class TransitionManager : MonoBehaviour
	{
        /// <summary>
        /// Loaded between rooms so the outgoing scene is removed before the next room's content
        /// loads.
        /// </summary>
        private const string EmptySceneName = "EmptyScene";

        #region Inspector fields
        [SerializeField] private GameObject parentObj;

        [SerializeField] private UIPanel panel;
		[SerializeField] private UITweener fadeTween;
        [SerializeField] private GameObject visualsContainer;
        [SerializeField] private UILabel tipLabel;
		[SerializeField] private UILabel roomLabel;
        [SerializeField] private Spin spinningCog;
        [SerializeField] private GenericNotificationPanel notificationPanelPrefab;
        [SerializeField] private GenericConfirmationPanel confirmationPanelPrefab;
        [SerializeField] private Collider fullScreenBlocker;
        [SerializeField] private GameObject gameFontWarmupParent;

        /// <summary>
        /// Both limits are measured against Time.time. The first limits the server room change, and
        /// the second limits how long load progress may stay unchanged.
        /// </summary>
        [SerializeField] private float secondsToChangeRoomBeforeTimeout = 8f;
        [SerializeField] private float secondsOfNoProgressBeforeTimeout = 12f;
        /// <summary>
        /// Applied as rotations per second about the forward axis when loading starts. The sign
        /// sets the spin direction.
        /// </summary>
        [SerializeField] private float cogSpinRate = -1f;
        #endregion

        /// <summary>
        /// The manager of the most recent transition. Entry points reuse it while IsTransitioning,
        /// so a new transition replaces the running one on the same UI.
        /// </summary>
        private static TransitionManager instance;
        /// <summary>
        /// Set to the bundle key being loaded and cleared when the current scene is unloaded.
        /// </summary>
        private static Bundles.BundleKey lastLoadedRoomBundleKey;

#region Actions
        // NOTE: Called on the next explorable room load, then cleared
        private static GameEvent<ExplorableRoomTransitionData> onNextEnterExplorableRoom = new GameEvent<ExplorableRoomTransitionData>();
        public static ISubscribableGameEvent<ExplorableRoomTransitionData> OnNextEnterExplorableRoom { get { return onNextEnterExplorableRoom; } }
#endregion

#region Public variables
        /// <summary>
        /// True from EnterCoroutine until ExitCoroutine finishes. GoToBattleRoom and
        /// ReturnToPreviousExplorableRoom do nothing while it is set.
        /// </summary>
        public static bool IsTransitioning { get; private set; }
		/// <summary>
		/// The room a battle or a failed change returns to. It is set by GoToBattleRoom's argument,
		/// or by a copy of the current explorable data carrying the player's position.
		/// </summary>
		public static ExplorableRoomTransitionData ExplorableReturnData { get; private set; }
		/// <summary>
		/// Set only after an explorable room loads successfully, and cleared by GoToLoginScene.
		/// </summary>
		public static ExplorableRoomTransitionData CurrentExplorableData { get; private set; }
#endregion

#region Private variables
		/// <summary>
		/// The running LoadCoroutine enumerator, or null when nothing is loading. LoadNextCoroutine
		/// checks it on every step.
		/// </summary>
		private IEnumerator currentLoadCoroutine;
        private static Vector3 lastPlayerPosition;
#endregion

#region Monobehaviours
		private void Awake()
		{
			// When any required reference is unset, the error is logged and the fade tween is not
			// reset.
			if(parentObj == null || panel == null || fadeTween == null || tipLabel == null || spinningCog == null || fullScreenBlocker == null)
			{
				Debug.LogError("[Transition] Inspector has unset members, set them all now!");
				return;
			}

			// Make sure all animations start in the OUT position
            fadeTween.ResetToBeginning();
		}
#endregion

#region Public methods
        public static void GoToExplorableRoom(ExplorableRoomTransitionData data)
        {
			Debug.Log("Calling transition to explorable room\n" + data);
            var transition = new ExplorableRoomTransition(data);
			// Always progress bar if already transitioning, abandon battle should never
			// be used to transfer to an explorable room
			if(IsTransitioning)
			{
				// StartLoading stops the running sequence and starts this one on the same manager,
				// without saving return data.
				instance.StartLoading(transition, InstantiateUIController(false, instance.panel.gameObject));
				return;
			}

			// Save the current explorable data
			if(CurrentExplorableData != null)
			{
				// Save the position if transition from a map to a map
				ExplorableReturnData = CurrentExplorableData.Copy();
				if(ExplorableRoomLogic.instance && ExplorableRoomLogic.instance.localPlayer)
				{
					ExplorableReturnData.SetSpawnPosition(ExplorableRoomLogic.instance.localPlayer.position);
				}
			}

			// A fresh manager for each transition. A manager destroys its own prefab root when it
			// exits.
			instance = InstantiateFromPrefab();
			// Uncached bundles must be downloaded, so they get the progress UI, while cached ones
			// use the simple UI.
			bool transitionWillTakeAges = !BundleManager.Instance.IsBundleCached(transition.ToBundleKey());
			instance.StartLoading(transition, InstantiateUIController(transitionWillTakeAges, instance.panel.gameObject));
		}

		public static void ReturnToPreviousExplorableRoom()
		{
			if(IsTransitioning)
			{
				return;
			}

			instance = InstantiateFromPrefab();

			// Uses ExplorableReturnData as the last explorable or battle transition left it.
			var transition = new ExplorableRoomTransition(ExplorableReturnData);
			instance.StartLoading(transition, InstantiateUIController(false, instance.panel.gameObject));
		}

        public static void GoToBattleRoom(BattleRoomTransitionData toData, ExplorableRoomTransitionData returnData)
        {
			if(IsTransitioning)
			{
				return;
			}

            // The caller supplies the return point instead of it being taken from the current
            // room.
            ExplorableReturnData = returnData;

            instance = InstantiateFromPrefab();

            var transition = new BattleRoomTransition(toData);

			bool transitionWillTakeAges = !BundleManager.Instance.IsBundleCached(transition.ToBundleKey());
			instance.StartLoading(transition, InstantiateUIController(transitionWillTakeAges, instance.panel.gameObject));
        }

        public static void GoToLoginScene()
        {
            // Cleared first, so the logout leaves no room to return to and the exit event has no
            // data to fire with.
            CurrentExplorableData = null;
            ExplorableReturnData = null;

            var transition = new LogoutTransition();

			// Always progress bar if already transitioning
			if(IsTransitioning)
			{
				instance.StartLoading(transition, InstantiateUIController(false, instance.panel.gameObject));
				return;
			}

			instance = InstantiateFromPrefab();
			instance.StartLoading(transition, InstantiateUIController(false, instance.panel.gameObject));
		}
#endregion

#region Private methods
        private static TransitionManager InstantiateFromPrefab()
        {
            var prefab = Resources.Load("Prefabs/Loading/UI (loading)");
            // DontDestroyOnLoad keeps the manager alive through the empty-scene load in
            // UnloadCurrentCoroutine. Without it, that load would destroy the manager partway
            // through the transition.
            var parentObject = UnityEngine.Object.Instantiate(prefab) as GameObject;
            var manager = parentObject.GetComponent<TransitionManager>();
            DontDestroyOnLoad(manager.gameObject);

            return manager;
        }

        private static TransitionUIController InstantiateUIController(bool transitionWillTakeAges, GameObject parent)
        {
            // Both UI variants are created under the manager's panel.
            if(transitionWillTakeAges)
            {
                var progressBlackTex = Resources.Load("GUI/BlackTex") as Texture2D;
                return ProgressTransitionUIController.InstantiateFromPrefab(parent, progressBlackTex);
            }

            return SimpleTransitionUIController.InstantiateFromPrefab(parent);
        }

        private void StartLoading(BaseTransition transition, TransitionUIController transitionUIController = null)
		{
            // Stops any earlier sequence first, so two sequences never drive the same UI.
            TerminateLoading();

            spinningCog.rotationsPerSecond = (Vector3.forward * cogSpinRate);

            bool canLoad = true;
            if(transition == null)
			{
				Debug.LogError("[Transition] Cannot load, no transition!");
				canLoad = false;
			}

            if (String.IsNullOrEmpty(transition.RoomKey))
			{
				Debug.LogError("[Transition] Cannot load, no room key!");
				canLoad = false;
			}

			// A transition that cannot load goes straight to the exit steps, which hide and remove
			// the loading UI.
			if(!canLoad)
			{
				StartCoroutine(ExitCoroutine(transition, transitionUIController));
				return;
			}

            Log.TrackInfo("Transition", "Starting transition to room=" + transition.RoomKey);
            // Kept so TerminateLoading can stop it and LoadNextCoroutine can see that it was
            // stopped.
            currentLoadCoroutine = LoadCoroutine(transition, transitionUIController);
			StartCoroutine(currentLoadCoroutine);
		}

        private void TerminateLoading()
		{
			if(currentLoadCoroutine == null)
			{
				return;
			}

			// This stops only the outer sequence. A stage it already started keeps running, which
			// is why LoadNextCoroutine polls for the null set next.
			StopCoroutine(currentLoadCoroutine);
			currentLoadCoroutine = null;
			Debug.LogWarning("[Transition] Terminated current transition");
		}

		private void UpdateTipLabel()
		{
			tipLabel.text = LoadingTipsScriptableObject.GetRandomTip();
		}

		private void UpdateRoomLabel(BaseTransition transition)
		{
			if(!String.IsNullOrEmpty(transition.RoomKey))
			{
				try
				{
					// Rooms the region controller does not support leave the label blank instead
					// of raising an error.
					roomLabel.text = "Travelling to " + RegionController.GetRoomName(transition.RoomKey);
				}
				catch(NotSupportedException)
				{
					roomLabel.text = String.Empty;
				}
			}
		}

        private static void HandleOnNextEnterExplorableRoom(ExplorableRoomTransitionData data)
        {
            // With null data, subscribers stay registered until a later explorable arrival.
            if(data == null || onNextEnterExplorableRoom == null)
            {
                return;
            }

            // Clear right after Fire makes each subscription fire only once.
            onNextEnterExplorableRoom.Fire(data);
            onNextEnterExplorableRoom.Clear();
        }

        private void RequestFontChars()
        {
			var chars = gameFontWarmupParent.GetComponentsInChildren<RequestChars>();

			foreach(var c in chars)
			{
                c.Request();
			}
        }
#endregion

#region Coroutines
		/// <summary>
		/// Each stage runs to completion before the next one starts. Stopping this enumerator stops
		/// the chain between stages.
		/// </summary>
		private IEnumerator LoadCoroutine(BaseTransition transition, TransitionUIController transitionUIController)
		{
            yield return StartCoroutine(EnterCoroutine(transition, transitionUIController));
            yield return StartCoroutine(ChangeRoomCoroutine(transition, transitionUIController));
            yield return StartCoroutine(UnloadCurrentCoroutine());
            yield return StartCoroutine(LoadNextCoroutine(transition, transitionUIController));
            yield return StartCoroutine(ExitCoroutine(transition, transitionUIController));
		}

        private IEnumerator EnterCoroutine(BaseTransition transition, TransitionUIController transitionUIController)
        {
            // Blocks input beneath the loading UI until ExitCoroutine disables it.
            fullScreenBlocker.enabled = true;

			IsTransitioning = true;
			UpdateTipLabel();
			RegionController.UpdatePlayersRoom(transition.RoomKey);

			// Locked here and unlocked in ExitCoroutine.
			Singleton<GameCore>.Instance.LockRoom();

            Log.TrackInfo("Transition", "Showing transition");
            if(transitionUIController != null)
            {
                transitionUIController.Show(true);
            }
			fadeTween.PlayForward();

			// Waits for the length of the fade, so the screen is covered before the room changes.
			yield return new WaitForSeconds(fadeTween.Duration);
        }

        private IEnumerator ChangeRoomCoroutine(BaseTransition transition, TransitionUIController transitionUIController)
        {
            bool hasChangedRoom = false;
            bool isOk = true;
            transition.ChangeRoom((bool r) =>
            {
                isOk = r;
                hasChangedRoom = true;
            });

            float changeRoomStartTime = Time.time;

            Log.TrackInfo("Transition", "Waiting to change to room=" + transition.RoomKey);
            bool waiting = true;
            // On each frame the loop starts as done, and any unfinished condition sets waiting
            // again. It ends once the change callback has fired, GameCore is ready and the local
            // user exists, or once isOk becomes false, for example when the callback reports
            // failure.
            while(waiting && isOk)
            {
                waiting = false;
            
                // For example, a change started at Time.time 10 with the 8 second default fails if
                // any condition is still pending after 18. A missing local user fails at once,
                // without waiting.
                bool timedOut = Time.time > (secondsToChangeRoomBeforeTimeout + changeRoomStartTime);

                if(!hasChangedRoom)
                {
                    if(timedOut)
                    {
                        Debug.LogError("[Transition] Timed out while waiting to change to room=" + transition.RoomKey);
                        isOk = false;
                    }
                    waiting = true;
                }

                // Logout transitions skip both the readiness check and the user check.
                bool isGameCoreReady = transition is LogoutTransition || Singleton<GameCore>.Instance.IsReadyToTransition;
                if(!isGameCoreReady)
                {
                    if(timedOut)
                    {
                        Debug.LogError("[Transition] Timed out while waiting for GameCore to get ready for transition");
                        isOk = false;
                    }
                    waiting = true;
                }

                bool doesUserExist = transition is LogoutTransition || Singleton<GameCore>.Instance.LocalUser != null;
                if(!doesUserExist)
                {
                    Debug.LogError("[Transition] Local user doesn't exist while trying to change to room=" + transition.RoomKey);
                    isOk = false;
                }
    
                yield return null;
            }
        
            if(isOk)
            {
                Log.TrackInfo("Transition", "Successfully changed to room=" + transition.RoomKey);
            }
            else
            {
                // With no explorable room to fall back to, or with a battle involved, the failure
                // goes to the network error dialog.
                if(ExplorableReturnData == null || CurrentExplorableData == null || 
                    Singleton<BattleRoomLogic>.IsCreated || transition is BattleRoomTransition)
                {
                    // Show progress icon while message box present
                    Singleton<RequestManager>.Instance.IsExperiencingNetworkIssues = true;
                    StartCoroutine(OnErrorCoroutine(transitionUIController));
                }
                else
                {
                    // Stopping the chain keeps the unload and load stages from running. Ok then
                    // only fades the loading UI away from the scene still shown, and Quit exits
                    // the game.
                    TerminateLoading();

                     // Coming from an explorable scene, fail gracefully
                    AetherlightMessage message = AetherlightMessage.FailedTransition;
                    Debug.LogError("[Transition] Showing message=" + message.ToMessage());
                    var panel = InstantiatePanel(confirmationPanelPrefab, true);
                    panel.Populate(
                        message,
                        () => StartCoroutine(ExitCoroutine(transition, transitionUIController)), // Ok
                        AetherlightMessageExtensions.QuitButtonText,
                        () => Singleton<GameCore>.Instance.Quit(true) 
                    );
                    panel.Show();
                }
            }
        }

        private IEnumerator UnloadCurrentCoroutine()
        {
            Log.TrackInfo("Transition", "Unloading current scene");
			// Real time since startup is not affected by time scale. The wait for server
			// transactions is capped at 7 seconds.
			float startWaitTime = UnityEngine.Time.realtimeSinceStartup;
			float timeoutTime = startWaitTime + 7f;
			while(Singleton<RequestManager>.Instance.UserTransactionStack.IsWaitingOnServer)
			{
                if(UnityEngine.Time.realtimeSinceStartup > timeoutTime)
				{
                    Debug.LogError("Timed out waiting for server transaction response, continuing transition");
					break;
				}
				yield return null;
			}

			// A transaction still open after the wait is discarded, and the managers are
			// reinitialised before the scene goes.
			if(Singleton<RequestManager>.Instance.UserTransactionStack.HasTransactionInProgress)
			{
                Debug.LogError("Discarding transaction in progress, continuing transition");
                Singleton<RequestManager>.Instance.UserTransactionStack.Discard();
                Singleton<GameCore>.Instance.InitialiseManagers();
			}

            // Clears the network flag that the change-failure path sets while its dialog is shown.
            Singleton<RequestManager>.Instance.IsExperiencingNetworkIssues = false;

            PlayerPrefs.Save();

            // Clear the pool
            AR_AudioManager.Instance.ClearPool();

            // Get rid of any UI currently open
            if(UIGamePanelManager.Instance)
            {
                UIGamePanelManager.Instance.Cleanup();
            }

            Singleton<GameCore>.Instance.NullifyCurrentRoomObject();
            // Loading the empty scene destroys the current room's objects, while this manager
            // survives through DontDestroyOnLoad.
            Application.LoadLevel(EmptySceneName);

            // NOTE: A frame needs to elapse before everything is cleaned up in the scene manager during level loading
            yield return null;

            // Bundles are unloaded only once the empty scene is in place. Unused assets and
            // garbage are then released, with a frame between each step.
            lastLoadedRoomBundleKey = null;
            BundleManager.Instance.UnloadAllBundles();

            yield return null;
            yield return Resources.UnloadUnusedAssets();

            yield return null;
            GC.Collect();
            yield return null;
        }

        private IEnumerator LoadNextCoroutine(BaseTransition transition, TransitionUIController transitionUIController)
        {
            Log.TrackInfo("Transition", "Loading scene from room=" + transition.RoomKey);
            lastLoadedRoomBundleKey = transition.ToBundleKey();
			// Stepped by hand instead of started, so each step can be checked for user loss,
			// termination and stalls before its yield value goes to Unity.
			var loadingCoroutine = transition.LoadCoroutine();

			float lastProgress = 0f;
			float lastProgressTime = Time.time;
            bool isOk = true;
			while(true)
			{
                // True when the local user is missing on a transition other than logout, which
                // fails the load.
                bool doesUserExist = Singleton<GameCore>.Instance.LocalUser == null && !(transition is LogoutTransition);
                if(doesUserExist)
                {
					Debug.LogError("[Transition] Local user doesn't exist while loading next room=" + transition.RoomKey);
					isOk = false;
                    break;
                }

				// TerminateLoading clears this field, and OnErrorCoroutine calls it, so a stopped
				// sequence ends this stage too.
				if(currentLoadCoroutine == null)
				{
					yield break;
				}

                if(!loadingCoroutine.MoveNext())
				{
					break;
                }

				yield return loadingCoroutine.Current;

				// Progress the bar
                var currProgress = transition.Progress;
                if(transitionUIController != null)
                {
                    transitionUIController.UpdateProgress(currProgress);
                }

				// For example, progress stuck at 0.5 since Time.time 20 with the 12 second default
				// starts the error flow after 32. That flow clears currentLoadCoroutine, so the
				// next step exits.
				if(Mathf.Approximately(lastProgress, currProgress))
				{
					if(Time.time > (lastProgressTime + secondsOfNoProgressBeforeTimeout))
					{
						Debug.LogError("[Transition] Timed out at progress=" + currProgress + " while loading next room=" + transition.RoomKey);
                        StartCoroutine(OnErrorCoroutine(transitionUIController));
                        
					}
				}
				else
				{
					lastProgress = currProgress;
					lastProgressTime = Time.time;
				}
			}

            // Request now as fonts have been loaded
            RequestFontChars();

            // Success needs both the checks made here and the transition's own IsOk.
            isOk &= transition.IsOk;
			if(isOk)
			{
				Log.TrackInfo("Transition", "Successfully loaded scene for room=" + transition.RoomKey);
				var explorableRoomTransition = transition as ExplorableRoomTransition;
				if(explorableRoomTransition != null)
				{
					// Only explorable transitions update the current data. Battle and logout
					// transitions leave it as it was.
					CurrentExplorableData = explorableRoomTransition.Data;
				}
			}
			else
			{
                Debug.LogError("[Transition] Encountered error loading scene for room=" + transition.RoomKey);
                StartCoroutine(OnErrorCoroutine(transitionUIController));
			}
        }

        private IEnumerator ExitCoroutine(BaseTransition transition, TransitionUIController transitionUIController)
        {
			// Mobiles should have a frame-limit to protect the battery
            if(Utils.IsMobile)
			{
                // Battle rooms are capped at 45 frames per second and other rooms at 30. Other
                // platforms keep their frame rate.
                if(transition is BattleRoomTransition)
                {
                    Application.targetFrameRate = 45;
                }
                else
                {
				    Application.targetFrameRate = 30;
                }
			}

            // Input is enabled again before the fade-out starts.
            fullScreenBlocker.enabled = false;
            Log.TrackInfo("Transition", "Hiding transition");

            fadeTween.PlayReverse();
            yield return new WaitForSeconds(fadeTween.Duration);

            if(transitionUIController != null)
            {
                transitionUIController.Show(false);
            }

            Log.TrackInfo("Transition", "Cleaning up transition");
            Singleton<GameCore>.Instance.UnlockRoom();

			// Cleared before the event fires, so a handler that starts a new transition creates a
			// fresh manager instead of reusing this one.
			IsTransitioning = false;

            HandleOnNextEnterExplorableRoom(CurrentExplorableData);

			// Destroying the prefab root also removes this manager and its UI, so it comes last.
			Destroy(parentObj);
        }

        private IEnumerator OnErrorCoroutine(TransitionUIController transitionUIController)
        {
            // Stops the load sequence and drops pending transactions before the player is asked
            // what to do.
            TerminateLoading();
            Singleton<RequestManager>.Instance.UserTransactionStack.Discard();

            bool? hasNetwork = null;
            // The nullable flag stays null until the availability callback reports.
            Singleton<GameCore>.Instance.CheckNetworkAvailability((bool r) => { hasNetwork = r; });
            while(hasNetwork == null)
            {
                yield return null;
            }

            int action = -1;
            // A working network means the server connection was lost. Otherwise the device has no
            // network.
            AetherlightMessage message = (hasNetwork == true)
                ? AetherlightMessage.SmartFoxConnectionLost
                : AetherlightMessage.NoNetwork;
            Debug.LogError("[Transition] Showing message=" + message.ToMessage());
            var panel = InstantiatePanel(confirmationPanelPrefab, true);
            panel.Populate(
                message,
                () => action = 0,
                AetherlightMessageExtensions.QuitButtonText,
                () => action = 1
            );
            panel.Show();

            // Polls every frame until Ok (0) or Quit (1) is pressed.
            while(action == -1)
            {
                yield return null;
            }

            switch(action)
            {
            case 0: // Ok
                // During a battle, reconnection goes to the start room. Elsewhere it goes to the
                // return room.
                if(Singleton<BattleRoomLogic>.IsCreated)
                {
                    Singleton<GameCore>.Instance.Reconnect(TransitionRoomMode.GoToStartRoom);
                }
                else
                {
                    Singleton<GameCore>.Instance.Reconnect(TransitionRoomMode.GoToReturnRoom);
                }

                while(Singleton<GameCore>.Instance.Status == GameStatus.Connecting ||
                    Singleton<GameCore>.Instance.Status == GameStatus.LoggingIn)
                {
                    yield return null;
                }

                // A failed reconnect restarts this coroutine, which shows the dialog again until
                // reconnection succeeds or the player quits.
                if(Singleton<GameCore>.Instance.Status == GameStatus.FailedToConnect ||
                    Singleton<GameCore>.Instance.Status == GameStatus.Disconnected)
                {
                    StartCoroutine(OnErrorCoroutine(transitionUIController));
                }
                break;

            case 1: // Quit
                Singleton<GameCore>.Instance.Quit(true);
                break;
            }
        }
#endregion

#region Event handlers
		public void OnTipButtonPress()
		{
			UpdateTipLabel();
		}
#endregion

#region Helper methods
        private T InstantiatePanel<T>(T panelPrefab, bool isNonModal = true) where T : UIGamePanel
        {
            T panel = UnityEngine.Object.Instantiate(panelPrefab) as T;

            // Only direct children of the panel get the loading UI's layer.
            foreach (Transform child in panel.transform)
            {
                child.gameObject.layer = parentObj.layer;
            }

            // One depth above the loading panel, so the new panel draws on top of it.
            panel.panel.depth = this.panel.depth + 1;

            parentObj.transform.AddChild(panel.transform, true);
            panel.IsNonModal = isNonModal;
            return panel;
        }
#endregion
	}
}
