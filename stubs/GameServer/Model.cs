// Stands in for the game's SmartFox server: the server's own users, rooms and zones.
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Util;

namespace GameServerStandIn
{
    public class ServerUser
    {
        internal ServerUser(int id, string name, Zone zone, LocalConnection connection, Account account)
        {
            Id = id;
            Name = name;
            Zone = zone;
            Connection = connection;
            Account = account;
        }

        public int Id { get; }
        public string Name { get; }
        public Zone Zone { get; }
        public Account Account { get; }
        public LocalConnection Connection { get; }
        public Dictionary<string, UserVariable> Variables { get; } = new Dictionary<string, UserVariable>();
        public List<ServerRoom> Rooms { get; } = new List<ServerRoom>();
        public ServerRoom LastJoinedRoom => Rooms.LastOrDefault();

        public SFSObject Describe() => Wire.User(Id, Name, Variables.Values);
    }

    public class ServerRoom
    {
        internal ServerRoom(int id, string name, Zone zone)
        {
            Id = id;
            Name = name;
            Zone = zone;
        }

        public int Id { get; }
        public string Name { get; }
        public Zone Zone { get; }
        public string Password { get; set; }
        public bool IsGame { get; set; }
        public int MaxUsers { get; set; } = 10;
        public int MaxVariables { get; set; } = 5;
        /// <summary>RoomExtension.Id from the settings that made the room: its commands answer requests sent to the room.</summary>
        public string ExtensionId { get; set; }
        /// <summary>Rooms that users create are removed when the last user leaves.</summary>
        public bool RemoveWhenEmpty { get; set; }
        public Dictionary<string, UserVariable> Variables { get; } = new Dictionary<string, UserVariable>();
        public List<ServerUser> Users { get; } = new List<ServerUser>();
        /// <summary>The room extension's own state (a battle), and what it does when a user leaves the room.</summary>
        public object ExtensionState { get; set; }
        public System.Action<ServerUser> UserLeft { get; set; }

        public SFSObject Describe(bool withUsers) =>
            Wire.Room(Id, Name, IsGame, MaxUsers, Variables.Values, withUsers ? Users.Select(u => u.Describe()) : null);
    }

    public class Zone
    {
        internal Zone(string name, bool needsAccount)
        {
            Name = name;
            NeedsAccount = needsAccount;
        }

        public string Name { get; }
        /// <summary>The game zone checks name and password against the accounts; the Login zone takes anyone.</summary>
        public bool NeedsAccount { get; }
        public List<ServerUser> Users { get; } = new List<ServerUser>();
        public List<ServerRoom> Rooms { get; } = new List<ServerRoom>();

        public ServerUser FindUser(string name) => Users.FirstOrDefault(u => string.Equals(u.Name, name, System.StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Error codes of LOGIN_ERROR, ROOM_JOIN_ERROR and ROOM_CREATION_ERROR.</summary>
    public static class ErrorCodes
    {
        public const short ZoneUnknown = 1;
        public const short WrongCredentials = 2;
        public const short AlreadyLoggedIn = 6;
        public const short RoomExists = 12;
        public const short RoomNotFound = 20;
        public const short RoomFull = 21;
        public const short AlreadyInRoom = 22;
        public const short WrongRoomPassword = 23;
        /// <summary>The account has no avatar yet: the client sends the user to the avatar page (MainMenu).</summary>
        public const short NoAvatar = 43;
        /// <summary>The account waits for activation (only when activation is required).</summary>
        public const short NotActivated = 44;
    }
}
