using System;
using System.Collections.Generic;
using UnityEngine;
using QuestSystem;
using Xml;

namespace Map
{
    /// <summary>
    /// The world's rooms and regions. The static part reads the room list (Resources/Map/Regions:
    /// &lt;regions default='roomKey'&gt; &lt;room key='..' name='..' battle='true' respawn='..'
    /// known='..' explorable='..' engine='..' swirl='..'/&gt; &lt;/regions&gt;; the flags are each
    /// region's starting state on the map). The instance keeps the player's map state in the
    /// user's quest globals ("map.regionKey.flag"), so it lasts between sessions.
    /// </summary>
    public class RegionController
    {
        private const string RegionsResourcePath = "Map/Regions";
        private const string CurrentRegionGlobalKey = "region";
        private const string CurrentLastRegionGlobalKey = "lastRegion";

        private const string KnownFlag = "known";
        private const string ExplorableFlag = "explorable";
        private const string EngineFlag = "engine";
        private const string SwirlFlag = "swirl";

        private static XMLNode regionsXml;

        #region Rooms
        private static XMLNode Regions
        {
            get
            {
                if (regionsXml == null)
                {
                    TextAsset asset = Resources.Load<TextAsset>(RegionsResourcePath);
                    if (asset == null)
                    {
                        Debug.LogError("[RegionController] No room list at Resources/" + RegionsResourcePath);
                        return new XMLNode("regions");
                    }
                    regionsXml = XMLNodeHandler.convert(asset.text);
                }
                return regionsXml;
            }
        }

        private static XMLNode FindRoom(string roomKey)
        {
            if (string.IsNullOrEmpty(roomKey))
            {
                return null;
            }
            foreach (XMLNode room in Regions.GetNodesOfType("room"))
            {
                if (room.GetString("key") == roomKey)
                {
                    return room;
                }
            }
            return null;
        }

        /// <summary>
        /// The name players see; throws NotSupportedException for a room the list does not have.
        /// </summary>
        public static string GetRoomName(string roomKey)
        {
            XMLNode room = FindRoom(roomKey);
            if (room == null)
            {
                throw new NotSupportedException("No name for room [" + roomKey + "]");
            }
            return room.GetString("name", roomKey);
        }

        public static string DefaultRegionKey()
        {
            return Regions.GetString("default");
        }

        public static bool IsBattleRoom(string roomKey)
        {
            XMLNode room = FindRoom(roomKey);
            return room != null && room.GetBoolean("battle", false);
        }

        /// <summary>
        /// Where a player who left the game inside a battle room comes back: the room's respawn
        /// room, else the default region.
        /// </summary>
        public static string GetBattleRespawnRoomKey(string roomKey)
        {
            XMLNode room = FindRoom(roomKey);
            string respawn = room != null ? room.GetString("respawn") : null;
            return string.IsNullOrEmpty(respawn) ? DefaultRegionKey() : respawn;
        }

        /// <summary>
        /// Remembers the room the player enters in the quest globals: "lastRegion" is the last
        /// room, "region" the last room that is no battle room. Nothing is written before the
        /// globals have loaded (that would overwrite them).
        /// </summary>
        public static void UpdatePlayersRoom(string roomKey)
        {
            if (string.IsNullOrEmpty(roomKey) || !GlobalsReady)
            {
                return;
            }
            QuestManager.Instance.UpdateGlobal(CurrentLastRegionGlobalKey, roomKey);
            if (!IsBattleRoom(roomKey))
            {
                QuestManager.Instance.UpdateGlobal(CurrentRegionGlobalKey, roomKey);
            }
        }

        private static bool GlobalsReady
        {
            get { return QuestManager.IsCreated && QuestManager.Instance.ReadyForRoomLoad; }
        }
        #endregion

        #region Map state
        public void SetGreatEngineState(string regionKey, bool state)
        {
            SetFlag(regionKey, EngineFlag, state);
        }

        public void SetExplorableState(string regionKey, bool state)
        {
            SetFlag(regionKey, ExplorableFlag, state);
        }

        public void SetAetherSwirl(string regionKey, bool state)
        {
            SetFlag(regionKey, SwirlFlag, state);
        }

        public void SetKnownState(string regionKey, bool state)
        {
            SetFlag(regionKey, KnownFlag, state);
        }

        /// <summary>
        /// The map's regions (every room that is no battle room): key and name.
        /// </summary>
        public Dictionary<string, string> ReturnRegions()
        {
            Dictionary<string, string> regions = new Dictionary<string, string>();
            foreach (XMLNode room in Regions.GetNodesOfType("room"))
            {
                string key = room.GetString("key");
                if (!string.IsNullOrEmpty(key) && !room.GetBoolean("battle", false))
                {
                    regions[key] = room.GetString("name", key);
                }
            }
            return regions;
        }

        /// <summary>
        /// The region's state: the player's own where set, else the room list's starting state. A
        /// region the list does not have is unknown.
        /// </summary>
        public RegionData FetchRegion(string regionKey)
        {
            XMLNode room = FindRoom(regionKey);
            if (room == null)
            {
                Debug.LogWarning("[RegionController] Unknown region [" + regionKey + "]");
            }

            RegionData data = new RegionData();
            data.key = regionKey;
            data.name = room != null ? room.GetString("name", regionKey) : regionKey;
            data.isKnown = GetFlag(regionKey, room, KnownFlag);
            data.isExplorable = GetFlag(regionKey, room, ExplorableFlag);
            data.engineVisible = GetFlag(regionKey, room, EngineFlag);
            data.hasAetherSwirling = GetFlag(regionKey, room, SwirlFlag);
            return data;
        }

        private static string FlagGlobalKey(string regionKey, string flag)
        {
            return "map." + regionKey + "." + flag;
        }

        private bool GetFlag(string regionKey, XMLNode room, string flag)
        {
            if (GlobalsReady)
            {
                string stored = QuestManager.Instance.GetGlobal(FlagGlobalKey(regionKey, flag));
                bool value;
                if (bool.TryParse(stored, out value))
                {
                    return value;
                }
            }
            return room != null && room.GetBoolean(flag, false);
        }

        private void SetFlag(string regionKey, string flag, bool state)
        {
            if (FindRoom(regionKey) == null)
            {
                Debug.LogError("[RegionController] Unknown region [" + regionKey + "]");
                return;
            }
            if (!GlobalsReady)
            {
                Debug.LogError("[RegionController] Cannot set " + flag + " of " + regionKey + ": the player's globals have not loaded");
                return;
            }
            QuestManager.Instance.UpdateGlobal(FlagGlobalKey(regionKey, flag), state.ToString());
        }
        #endregion
    }
}
