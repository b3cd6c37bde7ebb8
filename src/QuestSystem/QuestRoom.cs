/*
 * Ties a scene GameObject named "QuestProps_" plus a quest key to a QuestRoom component. Rooms can
 * be created with AddToScene, found one at a time by key, or collected for the whole scene into a
 * key-to-room dictionary. Both lookups go through GetQuestRoom, which attaches a default component
 * with isUnique false to any named object that lacks one. The key is recovered by stripping the
 * prefix from the object's name, so renaming an object changes its key.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuestSystem
{
    public class QuestRoom: MonoBehaviour
    {
        private const string QuestRoomObjectNamePrefix = "QuestProps_";

        public bool isUnique;

        public string GetQuestKey()
        {
            return GetQuestKey(gameObject);
        }

        private static string GetQuestKey (UnityEngine.Object obj)
        {
            // The check is ordinal and case-sensitive. A name without the prefix yields null and a
            // warning, and a name equal to the prefix alone yields an empty key.
            if (!obj.name.StartsWith(QuestRoomObjectNamePrefix, StringComparison.Ordinal))
            {
                Debug.LogWarning("Name of quest room object " + obj.name
                    + " in current scene does not start with \"QuestProps_\"");
                return null;
            }
            // For example, "QuestProps_forest" becomes the key "forest".
            return obj.name.Remove(0, QuestRoomObjectNamePrefix.Length);
        }

        public static QuestRoom AddToScene(string questKey)
        {
            var questRoomGameObj = new GameObject(QuestRoomObjectNamePrefix + questKey);
            return questRoomGameObj.AddComponent<QuestRoom>();
        }

        private static GameObject FindQuestRoomGO (string questKey)
        {
            // A null or empty key returns null without searching. GameObject.Find only sees active
            // objects.
            if (string.IsNullOrEmpty(questKey))
                return null;

            return GameObject.Find(QuestRoomObjectNamePrefix + questKey);
        }

        private static QuestRoom GetQuestRoom(GameObject go)
        {
            // This uses Unity's null check, so a destroyed object also returns null here.
            if (!go)
            {
                return null;
            }
            var qr = go.GetComponent<QuestRoom>();
            if (!qr)
            {
                qr = go.AddComponent<QuestRoom>();
                qr.isUnique = false;
                Debug.LogWarning("Quest room object with quest key " + qr.GetQuestKey()
                    + " in current scene has no QuestRoom component, added a default one");
            }
            return qr;
        }

        public static QuestRoom FindInCurrentScene(string questKey)
        {
            var go = FindQuestRoomGO(questKey);
            return GetQuestRoom(go);
        }

        public static Dictionary<string, QuestRoom> FindAllInCurrentScene()
        {
            var questRoomGameObjects = GameObjectUtil.FindAllGameObjectsWithPrefix(QuestRoomObjectNamePrefix);
            var questRooms = new Dictionary<string, QuestRoom>();
            foreach (var questRoomGO in questRoomGameObjects)
            {
                var questKey = GetQuestKey(questRoomGO);
                // This skips names without the prefix (null key) and names equal to the prefix
                // alone (empty key).
                if (string.IsNullOrEmpty(questKey))
                {
                    continue;
                }
                // Two objects with the same key overwrite each other, and the last one found wins.
                questRooms[questKey] = GetQuestRoom(questRoomGO);
            }

            return questRooms;
        }
    }

    public class QuestRoomData
    {
        public string RoomKey
        {
            get; set;
        }
        public bool IsUnique
        {
            get; set;
        }
    }
}
