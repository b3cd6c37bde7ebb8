using Sfs2X.Entities.Data;

using Item;

public partial class UpdateUserItemElement
{
	/// <summary>
	/// The server answer carries ITEM_CHANGE as ToSFSObject writes it: ITEM_KEY, the new COUNT,
	/// and IS_SEEN and DETAILS (XML text) when set.
	/// </summary>
	public override bool Apply(ISFSObject obj)
	{
		ISFSObject change = obj.GetSFSObject("ITEM_CHANGE");
		if (change == null)
		{
			return false;
		}

		UserItem item = new UserItem(change.GetUtfString("ITEM_KEY"), change.GetInt("COUNT"));
		if (change.ContainsKey("IS_SEEN"))
		{
			item.IsSeen = change.GetBool("IS_SEEN");
		}
		if (change.ContainsKey("DETAILS"))
		{
			item.SetDetails(Xml.XMLNodeHandler.convert(change.GetUtfString("DETAILS")));
		}

		return Apply(item);
	}
}
