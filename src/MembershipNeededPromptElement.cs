using System;

/// <summary>
/// A transaction element that prompts the membership needed purchase flow
/// </summary>
public partial class MembershipNeededPromptElement : GenericTransactionElement<String>
{
    /// <summary>
    /// Uses the base ToSFSObject, so only the type field is sent. Server outcomes of this type are
    /// built through GameCore.
    /// </summary>
    public const string Type = "MEMBERSHIP_NEEDED";

    public MembershipNeededPromptElement(OnApplyHandler<String> onApplyHandler)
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
    #endregion
}
