/*
 * Sends the debug request DEBUG_GET_ALL_SIDE_QUESTS. The reply's SIDEQUESTS array is turned into a
 * list of Quest definitions.
 */
using Sfs2X;
using System;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using QuestSystem;

public class TADebugGetAllSideQuestsER: TAExtensionRequest<List<Quest>>
{
    private const string NAME = "DEBUG_GET_ALL_SIDE_QUESTS";

    public TADebugGetAllSideQuestsER(SmartFox sf, Action<List<Quest>> onResponse) : base(sf, onResponse)
    {
    }

    protected override string Id { get { return NAME; } }

    protected override List<Quest> ProcessResponse(SFSObject evtParams)
    {
        var sideQuests = new List<Quest>();
        var sideQuestsSFSArray = evtParams.GetSFSArray("SIDEQUESTS");
        // A missing array gives an empty list rather than null. Null entries are skipped, and
        // every other entry fills a new Quest through FromDefinitionSFSObject.
        if (sideQuestsSFSArray != null)
        foreach (ISFSObject o in sideQuestsSFSArray)
        {
            if (null == o)
                continue;

            var quest = new Quest();
            quest.FromDefinitionSFSObject(o);
            sideQuests.Add(quest);
        }
        return sideQuests;
    }
}
