using QuestSystem;
using Sfs2X;
using Sfs2X.Entities.Data;
using UnityEngine;

/// <summary>
/// Unlike the main quest and quest-by-key requests, this one parses only the definition and reads
/// no ROOMS.
/// </summary>
public class TAGetNextSidequestER : TAExtensionRequest<Quest>
{
    private const string Name = "GET_NEXT_SIDE_QUEST";

    /// <summary>
    /// Initializes a new instance of the <see cref="TAGetNextSidequestER"/> class.
    /// </summary>
    /// <param name="sf">Smart Fox instance.</param>
    /// <param name="onResponse">On response.</param>
    public TAGetNextSidequestER(SmartFox sf, System.Action<Quest> onResponse)
        : base(sf, onResponse)
    {
    }

    #region Implementation overrides

    /// <summary>
    /// Gets the unique ID to represent this request.
    /// </summary>
    protected override string Id
    {
        get { return Name; }
    }

    /// <summary>
    /// Processes the response sent by the server initiated by this request.
    /// </summary>
    /// <param name="evtParams">Server response.</param>
    protected override Quest ProcessResponse(SFSObject evtParams)
    {
        ISFSObject questData = evtParams.GetSFSObject("QUEST");
        // No QUEST object in the reply gives null, which the callback receives.
        if (questData == null)
        {
            return null;
        }
        Quest quest = new Quest();
        quest.FromDefinitionSFSObject(questData);

        return quest;
    }

    #endregion
}
