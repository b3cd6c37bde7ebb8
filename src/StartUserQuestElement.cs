/*
 * Transaction element of type START_USER_QUEST that sends only the stored quest's key, under
 * QUEST_KEY. The Quest is the object last set by the inherited Apply.
 */
using System;

using Sfs2X.Entities.Data;

using QuestSystem;

/// <summary>
/// A transaction element that starts a quest for the user
/// </summary>
public partial class StartUserQuestElement : GenericTransactionElement<Quest>
{
    public const string Type = "START_USER_QUEST";

    public StartUserQuestElement(OnApplyHandler<Quest> onApplyHandler)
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
        if (this.Obj == null)
        {
            // With no quest stored, null is returned and Transaction.AddElement declines the
            // element.
            return null;
        }

        data.PutUtfString("QUEST_KEY", this.Obj.QuestKey);
        return data;
    }
    #endregion

    public override string ToString()
    {
        // Prints Key=null instead of throwing when nothing has been applied.
        return string.Format("[{0}: Key={1}]", ElementType, (this.Obj == null) ? "null" : this.Obj.QuestKey);
    }
}
