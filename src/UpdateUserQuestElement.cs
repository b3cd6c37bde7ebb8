/*
 * Transaction element of type UPDATE_USER_QUEST that serializes a quest's key, status and user
 * details as one QUEST_CHANGE entry. Its IsSupersededBy override lets
 * Transaction.RemoveAnySupersededBy drop an earlier queued update when a new update for the same
 * quest key arrives.
 */
using System;

using QuestSystem;

using Sfs2X.Entities.Data;

/// <summary>
/// A transaction element that updates a user's quest status
/// </summary>
public partial class UpdateUserQuestElement : GenericTransactionElement<UserQuest>
{
    public const string Type = "UPDATE_USER_QUEST";

    public UpdateUserQuestElement(OnApplyHandler<UserQuest> onApplyHandler)
        : base(onApplyHandler)
    {
    }

    #region implemented abstract members of TransactionElement
    public override string ElementType
    {
        get
        {
            return Type;
        }
    }

    public override ISFSObject ToSFSObject()
    {
        ISFSObject data = base.ToSFSObject();

        // Both the UserQuest and its inner quest are required; otherwise null keeps the element
        // out of the transaction.
        if (this.Obj == null || this.Obj.quest == null)
        {
            return null;
        }

        // UserStatus is cast to UserQuest.QuestStatus, and the details string comes from the
        // quest's ToUserDetails.
        ISFSObject questChange = UserQuest.ToSFSQuestChange(this.Obj.quest.QuestKey, (UserQuest.QuestStatus)this.Obj.quest.UserStatus, this.Obj.quest.ToUserDetails());
        if (questChange == null)
        {
            return null;
        }

        data.PutSFSObject("QUEST_CHANGE", questChange);

        return data;
    }

    /// <summary>
    /// Specifies if this transaction element is superseded by another
    /// </summary>
    public override bool IsSupersededBy(TransactionElement e)
    {
        // Class or base not compatible
        bool baseResult = base.IsSupersededBy(e);
        // If this element has no quest, the base answer (false) is returned, so nothing is
        // superseded.
        if (this.Obj == null || this.Obj.quest == null)
        {
            return baseResult;
        }

        // An element of any other type, or one without a quest, never supersedes this one.
        // Otherwise only matching quest keys count, so updates for two different quests both stay
        // queued.
        UpdateUserQuestElement other = e as UpdateUserQuestElement;
        if (other == null || other.Obj == null || other.Obj.quest == null)
        {
            return baseResult;
        }

        // Keys must match
        return (other.Obj.quest.QuestKey == this.Obj.quest.QuestKey);
    }
    #endregion
}
