using QuestSystem;

using Sfs2X.Entities.Data;

public partial class UpdateUserQuestElement
{
    /// <summary>
    /// The server answer carries QUEST_CHANGE as ToSFSObject writes it (QUEST_KEY, STATUS,
    /// DETAILS); the quest takes that user state before it is applied. An unknown key is not
    /// applied.
    /// </summary>
    public override bool Apply(ISFSObject obj)
    {
        ISFSObject change = obj.GetSFSObject("QUEST_CHANGE");
        if (change == null)
        {
            return false;
        }

        Quest quest = QuestManager.Instance.GetQuest(change.GetUtfString("QUEST_KEY"));
        if (quest == null)
        {
            return false;
        }

        quest.FromUserSFSObject(change);
        return Apply(new UserQuest(quest));
    }
}
