/*
 * Transaction element of type UPDATE_USER_ITEM that packs one UserItem's key, count, seen flag and
 * details into a single ITEM_CHANGE object.
 */
using System;

using Sfs2X.Entities.Data;

using Item;

/// <summary>
/// A transaction element that updates a user's item inventory contents
/// </summary>
public partial class UpdateUserItemElement : GenericTransactionElement<UserItem>
{
	public const string Type = "UPDATE_USER_ITEM";

	public UpdateUserItemElement(OnApplyHandler<UserItem> onApplyHandler)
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
		// Either a missing item or a null result from UserItem.ToSFSItemChange makes this return
		// null, so the transaction leaves the element out.
		if (this.Obj == null)
		{
			return null;
		}

		ISFSObject itemChange = UserItem.ToSFSItemChange(this.Obj.ItemKey, this.Obj.Count, this.Obj.IsSeen, this.Obj.Details);
		if (itemChange == null)
		{
			return null;
		}

		data.PutSFSObject("ITEM_CHANGE", itemChange);
		return data;
	}
	#endregion
}
