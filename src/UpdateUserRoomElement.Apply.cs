using Sfs2X.Entities.Data;

public partial class UpdateUserRoomElement
{
    /// <summary>
    /// The server answer carries ROOM_CHANGE as ToSFSObject writes it: ROOM_KEY and DETAILS (one
    /// string, or chunks when long).
    /// </summary>
    public override bool Apply(ISFSObject obj)
    {
        ISFSObject change = obj.GetSFSObject("ROOM_CHANGE");
        if (change == null)
        {
            return false;
        }

        RoomUpdate update = new RoomUpdate();
        update.RoomKey = change.GetUtfString("ROOM_KEY");
        update.UserDetailsXml = change.GetUtfStringOrArray("DETAILS");

        return Apply(update);
    }
}
