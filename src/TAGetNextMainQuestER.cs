using QuestSystem;
using Sfs2X;
using Sfs2X.Entities.Data;
using UnityEngine;

public class TAGetNextMainQuestER : TAExtensionRequest<Quest>
{

    /// <summary>
    /// Initializes a new instance of the <see cref="TAGetNextMainQuestER"/> class.
    /// </summary>
    /// <param name="sf">Smart Fox instance.</param>
    /// <param name="onResponse">On response.</param>
    public TAGetNextMainQuestER(SmartFox sf, System.Action<Quest> onResponse)
        : base(sf, onResponse)
    {
    }

    #region Implementation overrides

    /// <summary>
    /// Gets the unique ID to represent this request.
    /// </summary>
    protected override string Id
    {
        get { return "GET_NEXT_MAIN_QUEST"; }
    }

    /// <summary>
    /// Processes the response sent by the server initiated by this request.
    /// </summary>
    /// <param name="evtParams">Server response.</param>
    protected override Quest ProcessResponse(SFSObject evtParams)
    {
        ISFSObject questData = evtParams.GetSFSObject("QUEST");
        // A reply without a QUEST object gives null rather than an empty quest, so the callback
        // must accept null.
        if (questData == null)
        {
            return null;
        }
        Quest mainQuest = new Quest();
        mainQuest.FromDefinitionSFSObject(questData);

        // Rooms are appended to questRooms after the definition is parsed; a missing ROOMS entry,
        // or one that is not an SFSArray, adds none.
        SFSArray rooms = questData.GetSFSArray("ROOMS") as SFSArray;
        if (rooms != null)
        {
            foreach(SFSObject room in rooms)
            {
                QuestRoomData roomData = new QuestRoomData();
                roomData.RoomKey = room.GetUtfString("KEY");
                roomData.IsUnique = room.GetBool("ISUNIQUE");
                mainQuest.questRooms.Add(roomData);
            }
        }

        return mainQuest;
    }

    #endregion
}
