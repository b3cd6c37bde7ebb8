/*
 * The two next-quest helpers send their request with no arguments, while the other two first pass
 * a quest key, or a count, a location and a list of quests, through InitializeData.
 */
using System;
using System.Collections.Generic;

using QuestSystem;
using Sfs2X;

/// <summary>
/// Quest requests of TAExtensionRequestUtility.
/// </summary>
public static partial class TAExtensionRequestUtility
{
    public static bool GetNextMainQuest(SmartFox sf, Action<Quest> onResponse)
    {
        return new TAGetNextMainQuestER(sf, onResponse).Send();
    }

    public static bool GetNextSideQuest(SmartFox sf, Action<Quest> onResponse)
    {
        return new TAGetNextSidequestER(sf, onResponse).Send();
    }

    public static bool GetQuest(SmartFox sf, string questKey, Action<Quest> onResponse)
    {
        var request = new TAGetQuestER(sf, onResponse);
        request.InitializeData(questKey);
        return request.Send();
    }

    /// <summary>
    /// Arguments go to InitializeData in the order numberToGet, location, ignore, and the whole
    /// answer arrives as one SideQuestResponse.
    /// </summary>
    public static bool GetJobBoardSideQuests(SmartFox sf, int numberToGet, int location, List<Quest> ignore, Action<SideQuestResponse> onResponse)
    {
        var request = new TAGetJobBoardQuestsER(sf, onResponse);
        request.InitializeData(numberToGet, location, ignore);
        return request.Send();
    }
}
