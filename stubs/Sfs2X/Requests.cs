// Stands in for the SmartFox 2X client API: the requests a client sends, and the settings of a new room.
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace Sfs2X.Requests
{
    public interface IRequest
    {
    }

    /// <summary>
    /// The requests in this stub only hold their arguments and check none of them, whereas the
    /// library's requests validate their arguments when they are sent.
    /// </summary>
    public abstract class BaseRequest : IRequest
    {
    }

    public class LoginRequest : BaseRequest
    {
        public LoginRequest(string userName, string password, string zoneName) : this(userName, password, zoneName, null) { }

        public LoginRequest(string userName, string password, string zoneName, ISFSObject parameters)
        {
            (UserName, Password, ZoneName, Parameters) = (userName, password, zoneName, parameters);
        }

        public string UserName { get; }
        public string Password { get; }
        public string ZoneName { get; }
        public ISFSObject Parameters { get; }
    }

    public class LogoutRequest : BaseRequest
    {
    }

    public class ExtensionRequest : BaseRequest
    {
        public ExtensionRequest(string extCmd, ISFSObject parameters) : this(extCmd, parameters, null) { }

        /// <summary>A null room sends the request to the zone's extension.</summary>
        public ExtensionRequest(string extCmd, ISFSObject parameters, Room room)
        {
            (Command, Parameters, Room) = (extCmd, parameters ?? new SFSObject(), room);
        }

        public string Command { get; }
        public ISFSObject Parameters { get; }
        public Room Room { get; }
    }

    public class JoinRoomRequest : BaseRequest
    {
        public JoinRoomRequest(object id) : this(id, null, null, false) { }

        /// <summary>id is a room id, a room name or a Room. roomIdToLeave null leaves the last joined room, a negative one leaves none.</summary>
        public JoinRoomRequest(object id, string pass, int? roomIdToLeave, bool asSpect)
        {
            (RoomRef, Password, RoomIdToLeave, AsSpectator) = (id is Room r ? r.Id : id, pass, roomIdToLeave, asSpect);
        }

        public object RoomRef { get; }
        public string Password { get; }
        public int? RoomIdToLeave { get; }
        public bool AsSpectator { get; }
    }

    /// <summary>A null room (here and in the requests below) means the last joined room.</summary>
    public class LeaveRoomRequest : BaseRequest
    {
        public LeaveRoomRequest() { }
        public LeaveRoomRequest(Room room) { Room = room; }
        public Room Room { get; }
    }

    public class CreateRoomRequest : BaseRequest
    {
        public CreateRoomRequest(RoomSettings settings) : this(settings, false, null) { }

        public CreateRoomRequest(RoomSettings settings, bool autoJoin, Room roomToLeave)
        {
            (Settings, AutoJoin, RoomToLeave) = (settings, autoJoin, roomToLeave);
        }

        public RoomSettings Settings { get; }
        public bool AutoJoin { get; }
        public Room RoomToLeave { get; }
    }

    public class SetUserVariablesRequest : BaseRequest
    {
        public SetUserVariablesRequest(ICollection<UserVariable> userVariables) { Variables = userVariables.ToList(); }
        public List<UserVariable> Variables { get; }
    }

    public class SetRoomVariablesRequest : BaseRequest
    {
        public SetRoomVariablesRequest(ICollection<RoomVariable> roomVariables) : this(roomVariables, null) { }
        public SetRoomVariablesRequest(ICollection<RoomVariable> roomVariables, Room room) { (Variables, Room) = (roomVariables.ToList(), room); }
        public List<RoomVariable> Variables { get; }
        public Room Room { get; }
    }

    public class PublicMessageRequest : BaseRequest
    {
        public PublicMessageRequest(string message) : this(message, null, null) { }
        public PublicMessageRequest(string message, ISFSObject parameters, Room targetRoom) { (Message, Parameters, Room) = (message, parameters, targetRoom); }
        public string Message { get; }
        public ISFSObject Parameters { get; }
        public Room Room { get; }
    }

    /// <summary>An SFSObject for the other users of the room (or only the recipients given).</summary>
    public class ObjectMessageRequest : BaseRequest
    {
        public ObjectMessageRequest(ISFSObject obj) : this(obj, null, null) { }
        public ObjectMessageRequest(ISFSObject obj, Room targetRoom, ICollection<User> recipients) { (Message, Room, Recipients) = (obj, targetRoom, recipients?.ToList()); }
        public ISFSObject Message { get; }
        public Room Room { get; }
        public List<User> Recipients { get; }
    }

    public class RoomExtension
    {
        public RoomExtension(string id, string className) { (Id, ClassName) = (id, className); }
        public string Id { get; }
        public string ClassName { get; }
    }

    /// <summary>
    /// Only some of the library's room settings appear here, since the library also has settings
    /// such as GroupId, MaxSpectators, Permissions and Events; the defaults of 10 users and 5
    /// variables match the library's.
    /// </summary>
    public class RoomSettings
    {
        public RoomSettings(string name) { Name = name; }

        public string Name { get; set; }
        public string Password { get; set; }
        public bool IsGame { get; set; }
        public short MaxUsers { get; set; } = 10;
        public short MaxVariables { get; set; } = 5;
        public List<RoomVariable> Variables { get; set; } = new List<RoomVariable>();
        public RoomExtension Extension { get; set; }
    }
}
