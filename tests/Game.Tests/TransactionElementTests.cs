/*
 * Checks that the room and prop transaction elements find their change object inside a server
 * answer and hand the parsed update to the callback given at construction, then report success.
 */
using Sfs2X.Entities.Data;
using Xunit;

public class TransactionElementTests
{
    [Fact]
    public void RoomAndPropElementsApplyTheServerAnswer()
    {
        RoomUpdate room = default(RoomUpdate);
        // The callback stores the update in a local so the asserts can read it, and returns true.
        var roomElement = new UpdateUserRoomElement(r => { room = r; return true; });
        var roomChange = new SFSObject();
        roomChange.PutUtfString("ROOM_KEY", "NML_Printshop");
        roomChange.PutUtfString("DETAILS", "<room></room>");
        var roomAnswer = new SFSObject();
        roomAnswer.PutUtfString("type", UpdateUserRoomElement.Type);
        roomAnswer.PutSFSObject("ROOM_CHANGE", roomChange);

        Assert.True(roomElement.Apply(roomAnswer));
        Assert.Equal("NML_Printshop", room.RoomKey);
        Assert.Equal("<room></room>", room.UserDetailsXml);

        PropUpdate prop = default(PropUpdate);
        var propElement = new UpdateUserPropElement(p => { prop = p; return true; });
        var propChange = new SFSObject();
        propChange.PutUtfString("ROOM_KEY", "NML");
        propChange.PutUtfString("PROP_KEY", "Door");
        propChange.PutUtfString("ACTIVE", "False");
        var propAnswer = new SFSObject();
        // No "type" field is set here, yet Apply still succeeds on PROP_CHANGE alone.
        propAnswer.PutSFSObject("PROP_CHANGE", propChange);

        Assert.True(propElement.Apply(propAnswer));
        // The path joins ROOM_KEY and PROP_KEY with a dot: "NML" and "Door" give "NML.Door".
        Assert.Equal("NML.Door", prop.PropPath);
        // No STATE was sent, so NewState stays null, while the string "False" under ACTIVE is read
        // as the boolean false.
        Assert.Null(prop.NewState);
        Assert.False(prop.NewIsActive.Value);
        // An answer without PROP_CHANGE makes Apply return false.
        Assert.False(propElement.Apply(new SFSObject()));
    }
}
