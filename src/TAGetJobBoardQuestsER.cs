/*
 * Server request for job-board side quests. InitializeData fills the request variables with a
 * count, a location and the keys of quests to skip. ProcessResponse turns the reply's MISSIONS
 * array into Quest objects and returns them with the REMAINING count as a SideQuestResponse.
 */
using QuestSystem;
using Sfs2X;
using Sfs2X.Entities.Data;
using System;
using System.Collections.Generic;
using System.Linq;

public class TAGetJobBoardQuestsER : TAExtensionRequest<SideQuestResponse>
{
    private const string NAME = "GET_JOB_BOARD_SIDE_QUESTS";

    public TAGetJobBoardQuestsER(SmartFox sf, Action<SideQuestResponse> onResponse) : base(sf, onResponse)
    {
    }

    protected override string Id
    {
        get { return NAME; }
    }

    public void InitializeData(int numberToGet, int location, List<Quest> ignore)
    {
        Vars.PutInt("NumberToGet", numberToGet);
        Vars.PutInt("Location", location);

        // Without an ignore list, the IgnoreQuests key is left out of the request rather than sent
        // empty.
        if (ignore != null)
        {
            Vars.PutUtfStringArray("IgnoreQuests", ignore.Select(q=>q.QuestKey).ToArray());
        }
    }

    protected override SideQuestResponse ProcessResponse(SFSObject evtParams)
    {
        var quests = new List<Quest>();

        var arr = evtParams.GetSFSArray("MISSIONS");

        if (arr != null)
        foreach (ISFSObject o in arr)
        {
            // Null entries in the array are skipped, so the quest list can be shorter than the
            // array.
            if (o == null)
            {
                continue;
            }

            var quest = new Quest();
            quest.FromDefinitionSFSObject(o);
            quests.Add(quest);
        }

        var remaining = evtParams.GetInt("REMAINING");

        var questResponse = new SideQuestResponse
        {
            quests = quests,
            remaining = remaining,
        };

        return questResponse;
    }
}
