using QuestSystem;
using Sfs2X;
using Sfs2X.Entities.Data;
using UnityEngine;

public class TAGetQuestER : TAExtensionRequest<Quest>
{

    /// <summary>
    /// Initializes a new instance of the <see cref="TAGetQuestER"/> class.
    /// </summary>
    /// <param name="sf">Smart Fox instance.</param>
    /// <param name="onResponse">On response.</param>
    public TAGetQuestER(SmartFox sf, System.Action<Quest> onResponse)
        : base(sf, onResponse)
    {
    }

    public void InitializeData(string questKey)
    {
        // The quest is looked up by the KEY parameter; the reply's rooms use the same KEY name for
        // their own keys.
        Vars.PutUtfString("KEY", questKey);
    }

    #region Implementation overrides

    /// <summary>
    /// Gets the unique ID to represent this request.
    /// </summary>
    protected override string Id
    {
        get { return "GET_QUEST"; }
    }

    /// <summary>
    /// Processes the response sent by the server initiated by this request.
    /// </summary>
    /// <param name="evtParams">Evt parameters.</param>
    protected override Quest ProcessResponse(SFSObject evtParams)
    {
        ISFSObject questData = evtParams.GetSFSObject("QUEST");
        // A missing QUEST object gives null to the callback.
        if (questData == null)
        {
            return null;
        }
        Quest quest = new Quest();
        quest.FromDefinitionSFSObject(questData);

        // Room entries are appended after FromDefinitionSFSObject; a missing or non-SFSArray ROOMS
        // adds nothing.
        SFSArray rooms = questData.GetSFSArray("ROOMS") as SFSArray;
        if (rooms != null)
        {
            foreach (SFSObject room in rooms)
            {
                QuestRoomData roomData = new QuestRoomData();
                roomData.RoomKey = room.GetUtfString("KEY");
                roomData.IsUnique = room.GetBool("ISUNIQUE");
                quest.questRooms.Add(roomData);
            }
        }

        return quest;
    }

    #endregion
}
