/*
 * Serializable record pairing a quest key with the QuestRoom found for it. It counts as empty when
 * no room is held or the held room reports a different quest key. UpdateFromCurrentScene stores
 * the room, moves it to the scene root with a reset transform and, when sorting, gives it the next
 * value of a counter shared with the caller.
 */
using System;

using UnityEngine;

using ExeQ;
using Xml;
using QuestSystem;

[Serializable]
public class ExplorableQuestRoomContents
{
    [SerializeField]
    private string questKey;
    [SerializeField]
    private QuestRoom questRoom;

    public ExplorableQuestRoomContents(string questKey)
    {
        this.questKey = questKey;
    }

    public bool IsEmpty
    {
        get
        {
            return (!this.questRoom || this.questKey != this.questRoom.GetQuestKey());
        }
    }

    public string QuestKey
    {
        get
        {
            return this.questKey;
        }
    }

    public QuestRoom QuestRoom
    {
        get
        {
            return this.questRoom;
        }
    }

    public void UpdateFromCurrentScene(QuestRoom questRoom, ref int index, bool sortRoots)
    {
        this.questRoom = questRoom;

        if (this.questRoom != null)
        {
            this.questRoom.transform.parent = null;
            this.questRoom.transform.Reset();

            if (sortRoots)
                this.questRoom.transform.SetSiblingIndex(index++);
        }
    }
}
