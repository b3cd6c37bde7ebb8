using System;
using System.Collections;
using System.Linq;
using UnityEngine;

using Bundles;
using QuestSystem;
using Requests;

namespace Transition
{
    /// <summary>
    /// Moves the player into an explorable room: joins its server room, downloads the room's bundle,
    /// fetches the room configuration for the active quests and lets ExplorableRoomLogic build the
    /// room. Progress runs 0 to 0.4 while downloading, 0.4 to 0.5 while the configuration arrives,
    /// 0.5 to 0.95 while the room initialises and 0.95 to 1 while the music loads.
    /// </summary>
    public class ExplorableRoomTransition : BaseTransition
    {
        #region Constants
        private const float RoomDownloadProgress = 0.4f;
        private const float RoomConfigProgress = 0.5f;
        private const float RoomInitProgress = 0.95f;
        private const float WaitForMusicProgress = 1f;
        #endregion

        private BundleKey bundleKey;

        public ExplorableRoomTransitionData Data { get; private set; }

        public ExplorableRoomTransition(ExplorableRoomTransitionData data)
        {
            Data = data;
            bundleKey = data == null ? null : RoomDefinition.CreateExplorableBundleKey(data.RoomKey);
        }

        public override string RoomKey
        {
            get
            {
                return Data == null ? null : Data.RoomKey;
            }
        }

        public override BundleKey ToBundleKey()
        {
            return bundleKey;
        }

        /// <summary>
        /// Instances get their own server room, made when it does not exist yet.
        /// </summary>
        public override void ChangeRoom(Action<bool> onFinish)
        {
            base.ChangeRoom(onFinish);

            Singleton<GameCore>.Instance.ChangeRoomRequest(Data.ServerRoomName,
                () =>
                {
                    onFinish(true);
                }, () =>
                {
                    onFinish(false);
                }, Data.IsInstance);
        }

        public override IEnumerator LoadCoroutine()
        {
            Log.TrackInfo("ExplorableTransition", "Downloading scene");
            BundleManager.Instance.StartDownload(bundleKey, RequestType.RoomBundle, false, false);
            while (!BundleManager.Instance.IsAssetDownloaded(bundleKey))
            {
                Progress = BundleManager.Instance.GetDownloadProgress(bundleKey) * RoomDownloadProgress;
                yield return null;
            }

            Progress = RoomDownloadProgress;
            var roomPrefab = BundleManager.Instance.GetSingleAsset<GameObject>(bundleKey);
            if (roomPrefab == null)
            {
                Debug.LogError("[ExplorableTransition] Failed to load room bundle " + bundleKey);
                IsOk = false;
                yield break;
            }

            Log.TrackInfo("ExplorableTransition", "Fetching room config");
            var loader = new ExplorableRoomLoader(() => Singleton<GameCore>.Instance.SmartFox);
            string[] activeQuestKeys = QuestManager.Instance.activeQuests.Select(q => q.QuestKey).ToArray();
            if (!loader.LoadRoom(Data.ServerRoomName, Data.RoomConfigKey, activeQuestKeys))
            {
                Debug.LogError("[ExplorableTransition] Could not request the config of room=" + Data.RoomKey);
                IsOk = false;
                yield break;
            }

            // No timeout here; the transition manager's no-progress timeout ends a lost reply.
            while (!loader.IsLoaded)
            {
                yield return null;
            }
            Progress = RoomConfigProgress;

            Log.TrackInfo("ExplorableTransition", "Initialising scene");
            // GetSingleAsset hands out a copy of the bundle's prefab: that copy is the room.
            var room = roomPrefab;
            var roomDefinition = room.GetComponentInChildren<RoomDefinition>();
            var logic = room.GetComponentInChildren<ExplorableRoomLogic>();
            if (logic == null)
            {
                logic = room.AddComponent<ExplorableRoomLogic>();
            }

            // Registered first so the room gets the server's events while it sets up.
            Singleton<GameCore>.Instance.SetCurrentRoomObject(logic);

            var initialise = logic.InitialiseCoroutine(Data, loader, roomDefinition, (float p) =>
            {
                Progress = RoomConfigProgress + (p * (RoomInitProgress - RoomConfigProgress));
            });
            while (initialise.MoveNext())
            {
                yield return initialise.Current;
            }

            if (!logic.Initialised)
            {
                Debug.LogError("[ExplorableTransition] Room=" + Data.RoomKey + " did not initialise");
                IsOk = false;
                yield break;
            }

            Progress = RoomInitProgress;
            Log.TrackInfo("ExplorableTransition", "Waiting for music");
            var waitForLoad = WaitForMusic((float p) =>
            {
                Progress = RoomInitProgress + (p * (WaitForMusicProgress - RoomInitProgress));
            });
            while (waitForLoad.MoveNext())
            {
                yield return waitForLoad.Current;
            }

            Progress = WaitForMusicProgress;
        }
    }
}
