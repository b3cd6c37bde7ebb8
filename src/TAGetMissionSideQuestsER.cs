using System.Collections.Generic;
using System.Linq;
using QuestSystem;
using Sfs2X;
using Sfs2X.Entities.Data;
using UnityEngine;

/// <summary>
/// Asks the server for several side quests for a location, leaving out the quests listed in ignore.
/// </summary>
public class TAGetMissionSideQuestsER : TAExtensionRequest<SideQuestResponse>
{
    private const string NAME = "GET_MISSION_SIDE_QUESTS";

    /// <summary>
    /// Initializes a new instance of the <see cref="TAGetMissionSideQuestsER"/> class.
    /// </summary>
    /// <param name="sf">Smart Fox instance.</param>
    /// <param name="onResponse">On response.</param>
    public TAGetMissionSideQuestsER(SmartFox sf, System.Action<SideQuestResponse> onResponse)
        : base(sf, onResponse)
    {
    }

    #region Implementation overrides
    protected override string Id
    {
        get { return NAME; }
    }
    #endregion

    /// <summary>
    /// Initializes the data.
    /// </summary>
    /// <param name="numberToGet">Number to get.</param>
    /// <param name="location">Location.</param>
    /// <param name="ignore">Ignore.</param>
    public void InitializeData(int numberToGet, int location, List<Quest> ignore)
    {
        Vars.PutInt("NumberToGet", numberToGet);
        Vars.PutInt("Location", location);
        // A null ignore list leaves IgnoreQuests out entirely instead of sending an empty array.
        if (ignore != null)
        {
            // Ignored quests are sent by QuestKey only.
            Vars.PutUtfStringArray("IgnoreQuests", ignore.Select(q => q.QuestKey).ToArray());
        }
    }

    /// <summary>
    /// Gets the quest data from the response
    /// </summary>
    /// <returns>The <see cref="QuestSystem.SideQuestResponse"/>.</returns>
    /// <param name="evtParams">Evt parameters.</param>
    protected override SideQuestResponse ProcessResponse(SFSObject evtParams)
    {
        List<Quest> quests = new List<Quest>();
        ISFSArray questsArray = evtParams.GetSFSArray("MISSIONS");
        if (questsArray != null)
        foreach (ISFSObject missionData in questsArray)
        {
            // Null entries in MISSIONS are skipped, so the returned list can be shorter than the
            // array.
            if (missionData == null)
            {
                continue;
            }

            Quest quest = new Quest();
            quest.FromDefinitionSFSObject(missionData);
            quests.Add(quest);
        }
        // REMAINING comes from the server on its own and is not derived from the number of quests
        // returned.
        int remaining = evtParams.GetInt("REMAINING");

        return new SideQuestResponse
        {
            quests = quests,
            remaining = remaining
        };
    }
}
