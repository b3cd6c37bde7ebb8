using Sfs2X.Entities.Data;

using QuestSystem;

public partial class StartUserQuestElement
{
    /// <summary>
    /// The server answer carries the QUEST_KEY of the started quest; an unknown key is not applied.
    /// </summary>
    public override bool Apply(ISFSObject obj)
    {
        Quest quest = QuestManager.Instance.GetQuest(obj.GetUtfString("QUEST_KEY"));
        if (quest == null)
        {
            return false;
        }

        return Apply(quest);
    }
}
