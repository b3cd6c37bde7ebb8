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

    public abstract class BaseRequest : IRequest
    {
    }

    public class LoginRequest : BaseRequest
    {
        public LoginRequest(string userName, string password, string zoneName) : this(userName, password, zoneName, null) { }

        public LoginRequest(string userName, string password, string zoneName, ISFSObject parameters)
        {
            UserName = userName;
            Password = password;
            ZoneName = zoneName;
            Parameters = parameters;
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
        public ExtensionRequest(string extCmd, ISFSObject parameters) : this(extCmd, parameters, null)
        {
        }

        public ExtensionRequest(string extCmd, ISFSObject parameters, Room room)
        {
            Command = extCmd;
            Parameters = parameters ?? new SFSObject();
            Room = room;
        }

        public string Command { get; }
        public ISFSObject Parameters { get; }
        public Room Room { get; }
    }

    public class JoinRoomRequest : BaseRequest
    {
        public JoinRoomRequest(object id) : this(id, null, null, false) { }

        /// <summary>id is a room id (int), a room name (string) or a Room. roomIdToLeave null leaves the last joined room, a negative one leaves none.</summary>
        public JoinRoomRequest(object id, string pass, int? roomIdToLeave, bool asSpect)
        {
            RoomRef = id is Room r ? r.Id : id;
            Password = pass;
            RoomIdToLeave = roomIdToLeave;
            AsSpectator = asSpect;
        }

        public object RoomRef { get; }
        public string Password { get; }
        public int? RoomIdToLeave { get; }
        public bool AsSpectator { get; }
    }

    public class LeaveRoomRequest : BaseRequest
    {
        public LeaveRoomRequest() { }
        public LeaveRoomRequest(Room room) { Room = room; }

        /// <summary>Null leaves the last joined room.</summary>
        public Room Room { get; }
    }

    public class CreateRoomRequest : BaseRequest
    {
        public CreateRoomRequest(RoomSettings settings) : this(settings, false, null) { }

        public CreateRoomRequest(RoomSettings settings, bool autoJoin, Room roomToLeave)
        {
            Settings = settings;
            AutoJoin = autoJoin;
            RoomToLeave = roomToLeave;
        }

        public RoomSettings Settings { get; }
        public bool AutoJoin { get; }
        public Room RoomToLeave { get; }
    }

    public class SetUserVariablesRequest : BaseRequest
    {
        public SetUserVariablesRequest(ICollection<UserVariable> userVariables)
        {
            Variables = userVariables.ToList();
        }

        public List<UserVariable> Variables { get; }
    }

    public class SetRoomVariablesRequest : BaseRequest
    {
        public SetRoomVariablesRequest(ICollection<RoomVariable> roomVariables) : this(roomVariables, null) { }

        /// <summary>A null room means the last joined room.</summary>
        public SetRoomVariablesRequest(ICollection<RoomVariable> roomVariables, Room room)
        {
            Variables = roomVariables.ToList();
            Room = room;
        }

        public List<RoomVariable> Variables { get; }
        public Room Room { get; }
    }

    public class PublicMessageRequest : BaseRequest
    {
        public PublicMessageRequest(string message) : this(message, null, null) { }

        /// <summary>A null room means the last joined room.</summary>
        public PublicMessageRequest(string message, ISFSObject parameters, Room targetRoom)
        {
            Message = message;
            Parameters = parameters;
            Room = targetRoom;
        }

        public string Message { get; }
        public ISFSObject Parameters { get; }
        public Room Room { get; }
    }

    public class RoomExtension
    {
        public RoomExtension(string id, string className)
        {
            Id = id;
            ClassName = className;
        }

        public string Id { get; }
        public string ClassName { get; }
    }

    public class RoomSettings
    {
        public RoomSettings(string name)
        {
            Name = name;
            MaxUsers = 10;
            MaxVariables = 5;
            Variables = new List<RoomVariable>();
        }

        public string Name { get; set; }
        public string Password { get; set; }
        public bool IsGame { get; set; }
        public short MaxUsers { get; set; }
        public short MaxVariables { get; set; }
        public List<RoomVariable> Variables { get; set; }
        public RoomExtension Extension { get; set; }
    }
}
