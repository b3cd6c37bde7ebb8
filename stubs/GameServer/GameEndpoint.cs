// Stands in for the game's SmartFox server: one game server (endpoint) with its zones, users, rooms and messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace GameServerStandIn
{
    public class GameEndpoint : ILocalServer
    {
        public const string LoginZone = "Login";

        private readonly ServerHost host;
        private readonly List<LocalConnection> connections = new List<LocalConnection>();
        private readonly Dictionary<string, Zone> zones = new Dictionary<string, Zone>();
        private int nextUserId = 1;
        private int nextRoomId = 1;

        internal GameEndpoint(ServerHost host, ServerSettings.Endpoint settings, string gameZone)
        {
            this.host = host;
            Name = settings.Name;
            Host = settings.Host;
            Port = settings.Port;
            zones[LoginZone] = new Zone(LoginZone, false);
            zones[gameZone] = new Zone(gameZone, true);
            // The game's explorable rooms are there from the start and stay when empty.
            foreach (XElement room in host.Data.ExplorableRooms)
            {
                CreateRoom(zones[gameZone], (string)room.Attribute("key"), false, (int?)room.Attribute("maxUsers") ?? 20,
                    (int?)room.Attribute("maxVariables") ?? 20, null, GameData.RoomVariables(room), false);
            }
        }

        public string Name { get; }
        public string Host { get; }
        public int Port { get; }
        /// <summary>A down server refuses connections.</summary>
        public bool IsDown { get; private set; }

        /// <summary>Users logged in on this server, in any zone.</summary>
        public int OnlinePlayers { get { lock (host.Sync) { return zones.Values.Sum(z => z.Users.Count); } } }

        public Zone GetZone(string name) => zones.TryGetValue(name, out var z) ? z : null;
        public IEnumerable<ServerUser> AllUsers => zones.Values.SelectMany(z => z.Users);

        public bool Accept(LocalConnection connection)
        {
            lock (host.Sync)
            {
                if (IsDown)
                {
                    return false;
                }
                connections.Add(connection);
                return true;
            }
        }

        public void Closed(LocalConnection connection)
        {
            lock (host.Sync)
            {
                connections.Remove(connection);
                if (connection.Session is ServerUser user)
                {
                    RemoveUser(user);
                }
            }
        }

        /// <summary>Down: every connection is dropped and new ones are refused. Up: connections are accepted again.</summary>
        public void SetDown(bool down)
        {
            lock (host.Sync)
            {
                IsDown = down;
                List<LocalConnection> dropped = down ? connections.ToList() : new List<LocalConnection>();
                foreach (LocalConnection c in dropped)
                {
                    // Closed first, so the dropped user hears nothing more, then removed as the others see it.
                    c.Close("unknown");
                    Closed(c);
                }
            }
        }

        public void Receive(LocalConnection connection, IRequest request)
        {
            lock (host.Sync)
            {
                var user = connection.Session as ServerUser;
                if (request is LoginRequest login)
                {
                    Login(connection, user, login);
                    return;
                }
                if (user == null)
                {
                    Console.WriteLine("[GameServer] " + Name + ": request " + request.GetType().Name + " before login, ignored");
                    return;
                }
                switch (request)
                {
                    case LogoutRequest _:
                        RemoveUser(user);
                        connection.Session = null;
                        connection.Send(SFSEvent.LOGOUT, Data("zone", user.Zone.Name));
                        break;
                    case ExtensionRequest r:
                        Extension(user, r);
                        break;
                    case JoinRoomRequest r:
                        JoinRoom(user, r.RoomRef, r.Password, r.RoomIdToLeave);
                        break;
                    case LeaveRoomRequest r:
                        LeaveRoom(user, RoomOf(user.Zone, r.Room?.Id));
                        break;
                    case CreateRoomRequest r:
                        CreateRoom(user, r);
                        break;
                    case SetUserVariablesRequest r:
                        SetUserVariables(user, r.Variables);
                        break;
                    case SetRoomVariablesRequest r:
                        SetRoomVariables(user, RoomOf(user.Zone, r.Room?.Id), r.Variables.Cast<UserVariable>());
                        break;
                    case PublicMessageRequest r:
                        PublicMessage(user, RoomOf(user.Zone, r.Room?.Id), r.Message, r.Parameters);
                        break;
                    case ObjectMessageRequest r:
                        ObjectMessage(user, RoomOf(user.Zone, r.Room?.Id), r.Message, r.Recipients?.Select(x => x.Id).ToList());
                        break;
                }
            }
        }

        private static SFSObject Data(string key, string value)
        {
            var o = new SFSObject();
            o.PutUtfString(key, value);
            return o;
        }

        private static SFSObject Error(short code, string message)
        {
            var o = new SFSObject();
            o.PutInt("errorCode", code);
            o.PutUtfString("errorMessage", message);
            return o;
        }

        private static ServerRoom RoomOf(Zone zone, int? id) => id == null ? null : zone.Rooms.FirstOrDefault(r => r.Id == id);

        private void Login(LocalConnection connection, ServerUser current, LoginRequest r)
        {
            Zone zone = GetZone(r.ZoneName ?? "");
            if (zone == null)
            {
                connection.Send(SFSEvent.LOGIN_ERROR, Error(ErrorCodes.ZoneUnknown, "Zone " + r.ZoneName + " does not exist"));
                return;
            }

            string name = (r.UserName ?? "").Trim();
            Account account = null;
            var data = new SFSObject();
            if (zone.NeedsAccount)
            {
                account = host.Accounts.Find(name);
                if (account == null || account.Password != r.Password)
                {
                    connection.Send(SFSEvent.LOGIN_ERROR, Error(ErrorCodes.WrongCredentials, "Wrong user name or password"));
                    return;
                }
                if (account.Avatar == null)
                {
                    connection.Send(SFSEvent.LOGIN_ERROR, Error(ErrorCodes.NoAvatar, "The account has no avatar yet"));
                    return;
                }
                if (host.RequireActivation && !account.Activated)
                {
                    connection.Send(SFSEvent.LOGIN_ERROR, Error(ErrorCodes.NotActivated, "The account is not activated"));
                    return;
                }
                name = account.Username;
                data.PutUtfString("USER_STATUS", account.Status);
                data.PutBool("ACTIVATED", account.Activated);
                data.PutBool("FIRST_LOGIN", account.LastLogin == null);
                data.PutUtfString("EMAIL", account.Email ?? "");
                data.PutUtfString("CHARACTER_NAME", account.CharacterName ?? "");
                data.PutUtfString("GENDER", account.Gender ?? "");
                data.PutUtfString("AVATAR", account.Avatar);
            }
            else if (name.Length == 0)
            {
                name = "Guest#" + nextUserId;
            }

            ServerUser other = zone.FindUser(name);
            if (other != null && other != current)
            {
                connection.Send(SFSEvent.LOGIN_ERROR, Error(ErrorCodes.AlreadyLoggedIn, "User " + name + " is already logged in"));
                return;
            }

            // A session logged in elsewhere leaves its old zone once the new login succeeds.
            if (current != null)
            {
                RemoveUser(current);
            }
            if (account != null)
            {
                account.LastLogin = DateTime.UtcNow;
                host.Accounts.Save();
            }

            var user = new ServerUser(nextUserId++, name, zone, connection, account);
            if (account != null)
            {
                // The players in a room are drawn from their user variable "avatar" (NetworkedPlayer).
                user.Variables["avatar"] = new SFSUserVariable("avatar", account.Avatar);
            }
            zone.Users.Add(user);
            connection.Session = user;

            var rooms = new SFSArray();
            foreach (ServerRoom room in zone.Rooms)
            {
                rooms.AddSFSObject(room.Describe(false));
            }
            var msg = new SFSObject();
            msg.PutUtfString("zone", zone.Name);
            msg.PutSFSObject("user", user.Describe());
            msg.PutSFSObject("data", data);
            msg.PutSFSArray("rooms", rooms);
            connection.Send(SFSEvent.LOGIN, msg);
        }

        private void RemoveUser(ServerUser user)
        {
            foreach (ServerRoom room in user.Rooms.ToList())
            {
                LeaveRoom(user, room);
            }
            user.Zone.Users.Remove(user);
            if (user.Connection.Session == user)
            {
                user.Connection.Session = null;
            }
        }

        /// <summary>Sends an extension message (an answer or a push) to one user.</summary>
        public void SendExtension(ServerUser user, string cmd, SFSObject parameters, ServerRoom room = null)
        {
            var msg = new SFSObject();
            msg.PutUtfString("cmd", cmd);
            msg.PutSFSObject("params", parameters ?? new SFSObject());
            if (room != null)
            {
                msg.PutInt("roomId", room.Id);
            }
            user.Connection.Send(SFSEvent.EXTENSION_RESPONSE, msg);
        }

        private void Extension(ServerUser user, ExtensionRequest r)
        {
            ServerRoom room = RoomOf(user.Zone, r.Room?.Id);
            CommandHandler handler = host.Commands.Find(room?.ExtensionId, r.Command);
            if (handler == null)
            {
                Console.WriteLine("[GameServer] " + Name + ": no handler for command " + r.Command);
                return;
            }

            SFSObject answer;
            try
            {
                answer = handler(new CommandContext { Host = host, Server = this, Command = r.Command, Params = r.Parameters, User = user, Room = room });
            }
            catch (Exception e)
            {
                Console.WriteLine("[GameServer] " + Name + ": command " + r.Command + " failed: " + e);
                answer = CommandContext.Result("ERROR", "Server error");
            }
            if (answer != null)
            {
                SendExtension(user, r.Command, answer, room);
            }
        }

        /// <summary>Makes a room in a zone; the zone's users hear of it (ROOM_ADD).</summary>
        public ServerRoom CreateRoom(Zone zone, string name, bool isGame, int maxUsers, int maxVariables, string extensionId, IEnumerable<UserVariable> variables, bool removeWhenEmpty)
        {
            lock (host.Sync)
            {
                var room = new ServerRoom(nextRoomId++, name, zone)
                {
                    IsGame = isGame, MaxUsers = maxUsers, MaxVariables = maxVariables, ExtensionId = extensionId, RemoveWhenEmpty = removeWhenEmpty
                };
                foreach (UserVariable v in variables ?? Enumerable.Empty<UserVariable>())
                {
                    if (!v.IsNull())
                    {
                        room.Variables[v.Name] = v;
                    }
                }
                zone.Rooms.Add(room);
                var msg = new SFSObject();
                msg.PutSFSObject("room", room.Describe(false));
                foreach (ServerUser u in zone.Users)
                {
                    u.Connection.Send(SFSEvent.ROOM_ADD, msg);
                }
                return room;
            }
        }

        private void CreateRoom(ServerUser user, CreateRoomRequest r)
        {
            RoomSettings s = r.Settings;
            if (s == null || string.IsNullOrEmpty(s.Name) || user.Zone.Rooms.Any(x => x.Name == s.Name))
            {
                user.Connection.Send(SFSEvent.ROOM_CREATION_ERROR, Error(ErrorCodes.RoomExists, "A room named " + s?.Name + " exists already"));
                return;
            }
            ServerRoom room = CreateRoom(user.Zone, s.Name, s.IsGame, s.MaxUsers, s.MaxVariables, s.Extension?.Id, s.Variables?.Cast<UserVariable>(), true);
            room.Password = string.IsNullOrEmpty(s.Password) ? null : s.Password;
            if (r.AutoJoin)
            {
                JoinRoom(user, room.Id, s.Password, r.RoomToLeave?.Id ?? -1);
            }
        }

        private void JoinRoom(ServerUser user, object roomRef, string password, int? roomIdToLeave)
        {
            ServerRoom room = roomRef is string name ? user.Zone.Rooms.FirstOrDefault(x => x.Name == name) : RoomOf(user.Zone, roomRef as int?);
            SFSObject error = room == null ? Error(ErrorCodes.RoomNotFound, "Room " + roomRef + " does not exist")
                : room.Users.Contains(user) ? Error(ErrorCodes.AlreadyInRoom, "Already in room " + room.Name)
                : room.Users.Count >= room.MaxUsers ? Error(ErrorCodes.RoomFull, "Room " + room.Name + " is full")
                : room.Password != null && room.Password != password ? Error(ErrorCodes.WrongRoomPassword, "Wrong password for room " + room.Name)
                : null;
            if (error != null)
            {
                user.Connection.Send(SFSEvent.ROOM_JOIN_ERROR, error);
                return;
            }

            if (roomIdToLeave != null && roomIdToLeave >= 0)
            {
                ServerRoom leave = user.Rooms.FirstOrDefault(x => x.Id == roomIdToLeave);
                if (leave != null)
                {
                    LeaveRoom(user, leave);
                }
            }

            var enter = new SFSObject();
            enter.PutInt("roomId", room.Id);
            enter.PutSFSObject("user", user.Describe());
            foreach (ServerUser other in room.Users)
            {
                other.Connection.Send(SFSEvent.USER_ENTER_ROOM, enter);
            }
            room.Users.Add(user);
            user.Rooms.Add(room);
            var msg = new SFSObject();
            msg.PutSFSObject("room", room.Describe(true));
            user.Connection.Send(SFSEvent.ROOM_JOIN, msg);
        }

        private void LeaveRoom(ServerUser user, ServerRoom room)
        {
            if (room == null || !room.Users.Contains(user))
            {
                return;
            }
            var exit = new SFSObject();
            exit.PutInt("roomId", room.Id);
            exit.PutSFSObject("user", user.Describe());
            foreach (ServerUser u in room.Users)
            {
                u.Connection.Send(SFSEvent.USER_EXIT_ROOM, exit);
            }
            room.Users.Remove(user);
            user.Rooms.Remove(room);

            if (room.RemoveWhenEmpty && room.Users.Count == 0)
            {
                room.Zone.Rooms.Remove(room);
                var removed = new SFSObject();
                removed.PutInt("roomId", room.Id);
                foreach (ServerUser u in room.Zone.Users)
                {
                    u.Connection.Send(SFSEvent.ROOM_REMOVE, removed);
                }
            }
        }

        /// <summary>Sets (a null value removes) the user's variables; the user and everyone sharing a room with them hear of it.</summary>
        public void SetUserVariables(ServerUser user, IEnumerable<UserVariable> variables)
        {
            lock (host.Sync)
            {
                var changed = Apply(user.Variables, variables);
                // The quest globals are kept with the account: GET_USER_QUEST_GLOBALS answers them at the next login.
                UserVariable globals = changed.LastOrDefault(v => v.Name == GameCommands.GlobalsVariable);
                if (globals != null && user.Account != null)
                {
                    user.Account.State[GameCommands.GlobalsVariable] = globals.IsNull() ? null : globals.GetStringValue();
                    host.Accounts.Save();
                }
                // So is the avatar (GameCore.SaveAvatar): the next login's AVATAR is the one last set.
                UserVariable avatar = changed.LastOrDefault(v => v.Name == "avatar" && v.Value is string);
                if (avatar != null && user.Account != null)
                {
                    user.Account.Avatar = avatar.GetStringValue();
                    host.Accounts.Save();
                }
                var msg = new SFSObject();
                msg.PutInt("userId", user.Id);
                msg.PutSFSArray("vars", Wire.Vars(changed));
                foreach (ServerUser u in user.Rooms.SelectMany(x => x.Users).Append(user).Distinct())
                {
                    u.Connection.Send(SFSEvent.USER_VARIABLES_UPDATE, msg);
                }
            }
        }

        /// <summary>Sets (a null value removes) a room's variables; everyone in the room hears of it. user null: the server sets them.</summary>
        public void SetRoomVariables(ServerUser user, ServerRoom room, IEnumerable<UserVariable> variables)
        {
            lock (host.Sync)
            {
                if (room == null || (user != null && !room.Users.Contains(user)))
                {
                    return;
                }
                var list = variables.ToList();
                int added = list.Count(v => !v.IsNull() && !room.Variables.ContainsKey(v.Name));
                if (room.Variables.Count + added > room.MaxVariables)
                {
                    Console.WriteLine("[GameServer] " + Name + ": room " + room.Name + " allows " + room.MaxVariables + " variables; update refused");
                    return;
                }
                var changed = Apply(room.Variables, list);
                var msg = new SFSObject();
                msg.PutInt("roomId", room.Id);
                msg.PutSFSArray("vars", Wire.Vars(changed));
                foreach (ServerUser u in room.Users)
                {
                    u.Connection.Send(SFSEvent.ROOM_VARIABLES_UPDATE, msg);
                }
            }
        }

        private static List<UserVariable> Apply(Dictionary<string, UserVariable> store, IEnumerable<UserVariable> variables)
        {
            var changed = new List<UserVariable>();
            foreach (UserVariable v in variables)
            {
                if (v.IsNull())
                {
                    store.Remove(v.Name);
                }
                else
                {
                    store[v.Name] = v;
                }
                changed.Add(v);
            }
            return changed;
        }

        private void PublicMessage(ServerUser user, ServerRoom room, string message, ISFSObject parameters)
        {
            if (room == null || !room.Users.Contains(user))
            {
                return;
            }
            var msg = new SFSObject();
            msg.PutInt("roomId", room.Id);
            msg.PutInt("senderId", user.Id);
            msg.PutUtfString("message", message);
            if (parameters != null)
            {
                msg.PutSFSObject("data", parameters);
            }
            foreach (ServerUser u in room.Users)
            {
                u.Connection.Send(SFSEvent.PUBLIC_MESSAGE, msg);
            }
        }

        private void ObjectMessage(ServerUser user, ServerRoom room, ISFSObject message, List<int> recipients)
        {
            if (room == null || !room.Users.Contains(user))
            {
                return;
            }
            var msg = new SFSObject();
            msg.PutInt("senderId", user.Id);
            msg.PutSFSObject("message", message ?? new SFSObject());
            foreach (ServerUser u in room.Users.Where(x => x != user && (recipients == null || recipients.Contains(x.Id))))
            {
                u.Connection.Send(SFSEvent.OBJECT_MESSAGE, msg);
            }
        }

        /// <summary>An admin message to every user on this server, or only to the named one.</summary>
        public void SendAdminMessage(string message, SFSObject data, string userName)
        {
            lock (host.Sync)
            {
                var msg = new SFSObject();
                msg.PutSFSObject("sender", Wire.User(-1, "Admin", null));
                msg.PutUtfString("message", message);
                if (data != null)
                {
                    msg.PutSFSObject("data", data);
                }
                foreach (ServerUser u in AllUsers.Where(x => userName == null || string.Equals(x.Name, userName, StringComparison.OrdinalIgnoreCase)))
                {
                    u.Connection.Send(SFSEvent.ADMIN_MESSAGE, msg);
                }
            }
        }
    }
}
