using Sfs2X.Entities.Data;

public partial class UpdateUserPropElement
{
	/// <summary>
	/// The server answer carries PROP_CHANGE as ToSFSObject writes it: ROOM_KEY and PROP_KEY, and
	/// STATE and ACTIVE ("True"/"False") when they changed.
	/// </summary>
	public override bool Apply(ISFSObject obj)
	{
		ISFSObject change = obj.GetSFSObject("PROP_CHANGE");
		if (change == null)
		{
			return false;
		}

		PropUpdate update = new PropUpdate();
		update.PropPath = change.GetUtfString("ROOM_KEY") + "." + change.GetUtfString("PROP_KEY");
		if (change.ContainsKey("STATE"))
		{
			update.NewState = change.GetUtfString("STATE");
		}
		if (change.ContainsKey("ACTIVE"))
		{
			update.NewIsActive = bool.Parse(change.GetUtfString("ACTIVE"));
		}

		return Apply(update);
	}
}
