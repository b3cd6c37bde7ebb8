/*
 * Pairs a list of side quests with an integer count named remaining.
 */
using System.Collections.Generic;

namespace QuestSystem
{
    public struct SideQuestResponse
    {
        public List<Quest> quests;
        public int remaining;
    }
}
