using System.Collections.Generic;

using Sfs2X.Entities.Data;

using Item;

public partial class AddUserItemPackageElement
{
    /// <summary>
    /// The server answer carries ITEM_CHANGES, one ITEM_KEY/COUNT entry per item (currencies as
    /// CUR_Aether and CUR_RP), as ToSFSObject writes them; they are applied as one package.
    /// </summary>
    public override bool Apply(ISFSObject obj)
    {
        List<PackageItem> items = new List<PackageItem>();
        ISFSArray changes = obj.GetSFSArray("ITEM_CHANGES");
        if (changes != null)
        {
            for (int i = 0; i < changes.Count; i++)
            {
                ISFSObject change = changes.GetSFSObject(i);
                items.Add(new PackageItem(change.GetUtfString("ITEM_KEY"), change.GetInt("COUNT")));
            }
        }

        return Apply(new Package(items));
    }
}
