/*
 * Moves the client into a server-side battle room and loads its scene content in two phases, both
 * driven by the transition manager. ChangeRoom asks the server either to create the room with
 * battle settings, falling back to joining it if creation fails, or to join it directly, and
 * reports through onFinish. LoadCoroutine then downloads the room bundle, passes the last joined
 * room to BattleRoomLogic to initialise or join the battle, and waits for music, mapping each
 * stage onto one shared Progress value. LoadCoroutine reads the last joined room and the
 * IsCreatingRoom flag left by ChangeRoom, so ChangeRoom must finish first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Battle;
using Bundles;
using Requests;
using Sfs2X.Entities;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;

namespace Transition
{
    public class BattleRoomTransition : BaseTransition
    {
        #region Constants
        /// <summary>
        /// Bundle download fills Progress from 0 to 0.5. A download at 60% shows 0.6 × 0.5 = 0.3.
        /// </summary>
        private const float RoomDownloadProgress = 0.5f;

        // NOTE: The remaining allocated base progress region are:
        // - 0% = start
        // - 95% = BattleRoomLogic initialisation
        private const float RoomInitProgress = 0.95f;
        /// <summary>
        /// Music loading fills the last band, from 0.95 to 1. Music at half gives 0.95 + 0.5 × 0.05
        /// = 0.975.
        /// </summary>
        private const float WaitForMusicProgress = 1f;
        #endregion

        #region Private vars
        /// <summary>
        /// Held as a struct field, so the failure callback in ChangeRoom changes this instance's
        /// own copy, and LoadCoroutine later reads that change.
        /// </summary>
        private BattleRoomTransitionData data;
        private BundleKey bundleKey;
        #endregion

        public BattleRoomTransition(BattleRoomTransitionData data)
        {
            this.data = data;
            // Computed once here, so ToBundleKey, the download and the asset lookup all use the
            // same key.
            bundleKey = RoomDefinition.CreateBattleBundleKey(this.data.RoomKey);
        }

        public override string RoomKey 
        {
            get 
            {
                return data.RoomKey;
            }
        }

        public override BundleKey ToBundleKey()
        {
            return bundleKey;
        }

        public override void ChangeRoom(Action<bool> onFinish)
        {
            base.ChangeRoom(onFinish);

            Singleton<GameCore>.Instance.SendIsBattling(true);

            // Create mode builds the server room from this client's settings. Join mode expects
            // the room to exist already.
            if(data.IsCreatingRoom)
            {
                // CREATE BATTLE ROOM
                RoomSettings settings = DefaultBattleRoomSettings(data.ServerRoomName, data.MobData.Key,
                    data.MobData.TypeKey, data.MobData.RoomKey);
                Singleton<GameCore>.Instance.CreateRoomRequest(settings, 
                    () =>
                    {
                        onFinish(true);
                    }, () =>
                    {
                        // Fail to create battle room, already exists,
                        // attempt to join room
                        data.IsCreatingRoom = false;
                        JoinRoom(onFinish);
                    });
            }
            else
            {
                JoinRoom(onFinish);
            }
        }

        public override IEnumerator LoadCoroutine()
		{
            Log.TrackInfo("BattleTransition", "Downloading scene");
            // The loop below polls every frame until the bundle reports downloaded, with no
            // timeout of its own.
            BundleManager.Instance.StartDownload(bundleKey, RequestType.RoomBundle, false, false);
            while(!BundleManager.Instance.IsAssetDownloaded(bundleKey))
            {
                Progress = (BundleManager.Instance.GetDownloadProgress(bundleKey) * RoomDownloadProgress);
                yield return null;
            }

            Progress = RoomDownloadProgress;
            Log.TrackInfo("BattleTransition", "Initialising scene");
            // Only a null check is made on the prefab here. A missing asset fails the transition
            // through IsOk, and the stages after it do not run.
            var roomPrefab = BundleManager.Instance.GetSingleAsset<GameObject>(bundleKey);
            if(roomPrefab == null)
            {
                Debug.LogError("[BattleTransition] Failed to load battle room bundle " + bundleKey);
                IsOk = false;
                yield break;
            }

            // The room joined or created during ChangeRoom. Without it BattleRoomLogic has nothing
            // to attach to.
            var room = (SFSRoom)Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom;
            if(room == null)
            {
                Debug.LogError("[BattleTransition] Failed to get battle room name, last joined room is null");
                IsOk = false;
                yield break;
            }

            bool waiting = true;
            // Set before initialising, so GameCore already points at the battle logic while the
            // battle sets itself up.
            Singleton<GameCore>.Instance.SetCurrentRoomObject(Singleton<BattleRoomLogic>.Instance);

            // Create room
            if(data.IsCreatingRoom)
            {
                Debug.Log("[BattleTransition] Creating battle room with data: " + data.MobData);
                Singleton<BattleRoomLogic>.Instance.InitialiseAndJoinBattleRoom(room, data.MobData, (bool r) =>
                {
                    waiting = false;
                    IsOk = r;
                }, (float p) =>
                {
                    // Init progress p from 0 to 1 fills the band from 0.5 to 0.95. For example, p
                    // = 0.5 gives 0.5 + 0.5 × 0.45 = 0.725.
                    Progress = RoomDownloadProgress + (p * (RoomInitProgress - RoomDownloadProgress));
                }); 
            }
            // Join room
            else
            {
                Debug.Log("[BattleTransition] Joining battle room with data: " + data.MobData);
                Singleton<BattleRoomLogic>.Instance.JoinBattleRoom(room, data.MobData, (bool r) =>
                {
                    waiting = false;
                    IsOk = r;
                }, (float p) =>
                {
                    Progress = RoomDownloadProgress + (p * (RoomInitProgress - RoomDownloadProgress));
                });
            }

            // Both branches clear waiting only from their finish callback. IsOk holds the
            // callback's result.
            while(waiting)
            {
                yield return null;
            }

            // Wait for the battle room intro music to start loading
            Progress = RoomInitProgress;
            Log.TrackInfo("BattleTransition", "Waiting for music");
            var waitForLoad = WaitForMusic((float p) =>
            {
                Progress = RoomInitProgress + (p * (WaitForMusicProgress - RoomInitProgress));
            });

            // Steps the music enumerator by hand and passes each yielded value upward, so the
            // caller keeps receiving every step while the callback advances Progress.
            while(waitForLoad.MoveNext())
            {
                yield return waitForLoad.Current;
            }            

            yield return null;
		}

        /// <summary>
        /// Changes to ServerRoomName on the server. Success and failure are both passed to
        /// onFinish, so a missing room ends the change stage with false.
        /// </summary>
        private void JoinRoom(Action<bool> onFinish)
        {
            Singleton<GameCore>.Instance.ChangeRoomRequest(data.ServerRoomName, 
                () =>
                {
                    onFinish(true);
                }, () =>
                {
                    // Failed to change to battle room, most likely room doesn't exist
                    onFinish(false);
                }, false);
        }
        #region Default room settings
        /// <summary>
        /// Builds settings for a new game room that holds the mob's keys and the current fog state
        /// as room variables.
        /// </summary>
        private static RoomSettings DefaultBattleRoomSettings(string roomKey, string mobKey, string mobTypeKey, string mobRoomKey)
        {
            // The room is named with the name passed in as roomKey, which ChangeRoom supplies from
            // ServerRoomName.
            RoomSettings settings = new RoomSettings(roomKey);

            settings.MaxUsers = 3;
            settings.MaxVariables = 20;

            settings.Extension = new RoomExtension("__lib__", "com.aetherlight.battle.BattleRoomExtension");

            settings.IsGame = true;

            // Mark fog level if and only if it is locally overriden
            float fogOverride = -1f;
            // fogLevelOverride stays at -1 unless the local fog is overridden. For example, an
            // override at 0.4 sends 0.4 in both fog variables, and no override sends the current
            // level plus -1.
            if(ExplorableRoomLogic.instance.fogController.UsingLocalOverride)
            {
                fogOverride = ExplorableRoomLogic.instance.fogController.fogLevel;
            }

            // Fog values are converted to double before they are stored as room variables.
            settings.Variables = new List<RoomVariable>{
                new SFSRoomVariable("fogLevel", (double)ExplorableRoomLogic.instance.fogController.fogLevel),
                new SFSRoomVariable("fogLevelOverride", (double)fogOverride),
                new SFSRoomVariable("mobKey", mobKey),
                new SFSRoomVariable("mobTypeKey", mobTypeKey),
                new SFSRoomVariable("mobRoomKey", mobRoomKey)
            };

            return settings;
        }
        #endregion
    }
}
