/*
 * Builds the wire form of a package grant. The package can hold Aether, RP and a list of items.
 * Each nonzero amount becomes its own item-change entry under ITEM_CHANGES. The Package that gets
 * serialized is Obj, the object last stored by the inherited Apply.
 */
using System;

using Sfs2X.Entities.Data;

using Item;

/// <summary>
/// A transaction element that allows adding multiple items to the user
/// </summary>
public partial class AddUserItemPackageElement : GenericTransactionElement<Package>
{
    public const string Type = "ADD_USER_ITEM_PACKAGE";

    public AddUserItemPackageElement(OnApplyHandler<Package> onApplyHandler, OnProcessHandler<Package> onProcessHandler)
        : base(onApplyHandler, onProcessHandler)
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
        // A missing or empty package returns null, and Transaction.AddElement then refuses to add
        // this element.
        if (this.Obj == null || this.Obj.IsEmpty())
        {
            return null;
        }

        ISFSArray itemChanges = new SFSArray();
        // Aether and RP go out first, as item changes keyed CUR_Aether and CUR_RP. A zero currency
        // amount is left out.
        if (this.Obj.Aether != 0)
        {
            itemChanges.AddSFSObject(UserItem.ToSFSItemChange("CUR_Aether", Obj.Aether, null, null));
        }

        if (this.Obj.RP != 0)
        {
            itemChanges.AddSFSObject(UserItem.ToSFSItemChange("CUR_RP", Obj.RP, null, null));
        }

        // Parse all items for their quantities
        foreach (PackageItem packageItem in this.Obj.Items)
        {
            // Null entries and zero amounts are skipped, so an item with amount 0 sends nothing.
            if (packageItem == null || packageItem.Amount == 0)
            {
                continue;
            }

            itemChanges.AddSFSObject(UserItem.ToSFSItemChange(packageItem.ItemKey, packageItem.Amount, null, null));
        }

        // If no entry was added, the element is still returned, carrying only its type and no
        // ITEM_CHANGES array.
        if (itemChanges.Count > 0)
        {
            data.PutSFSArray("ITEM_CHANGES", itemChanges);
        }

        return data;
    }
    #endregion
}
