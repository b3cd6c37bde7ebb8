// Stands in for the SmartFox 2X client API: the client object (connection, requests, local model, event queue).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using Sfs2X.Util;

namespace Sfs2X
{
    public class SmartFox
    {
        private readonly object sync = new object();
        private readonly Queue<KeyValuePair<string, ISFSObject>> inbox = new Queue<KeyValuePair<string, ISFSObject>>();
        private readonly Dictionary<string, List<EventListenerDelegate>> listeners = new Dictionary<string, List<EventListenerDelegate>>();
        private readonly Dictionary<int, SFSUser> users = new Dictionary<int, SFSUser>();
        private readonly List<SFSRoom> rooms = new List<SFSRoom>();
        private LocalConnection connection;

        public SmartFox() { }
        public SmartFox(bool debug) { Debug = debug; }

        public bool Debug { get; set; }
        /// <summary>True (the default): events wait in a queue for ProcessEvents. False: they are dispatched as they arrive.</summary>
        public bool ThreadSafeMode { get; set; } = true;
        public bool IsConnected { get { lock (sync) { return connection != null && connection.IsOpen; } } }
        public bool IsJoining { get; private set; }
        public string CurrentZone { get; private set; }
        public User MySelf { get; set; }
        public Room LastJoinedRoom { get; set; }
        public List<Room> RoomList => rooms.Cast<Room>().ToList();
        public List<Room> JoinedRooms => rooms.Where(r => r.IsJoined).Cast<Room>().ToList();

        public Room GetRoomByName(string name) => rooms.FirstOrDefault(r => r.Name == name);
        public Room GetRoomById(int id) => rooms.FirstOrDefault(r => r.Id == id);

        private LocalConnection Current { get { lock (sync) { return connection; } } }

        private bool Replace(LocalConnection expected, LocalConnection next)
        {
            lock (sync)
            {
                bool match = connection == expected;
                connection = match ? next : connection;
                return match;
            }
        }

        /// <summary>Reaches the server registered at host:port; CONNECTION tells whether it answered.</summary>
        public void Connect(string host, int port)
        {
            if (IsConnected)
            {
                return;
            }
            // Unlike the library, which opens a socket, Connect here only looks up a server
            // registered in LocalEndpoints. An unregistered host:port, or a server whose Accept
            // returns false, yields a CONNECTION event with success false, queued like any other
            // event.
            ILocalServer server = LocalEndpoints.Find(host, port);
            LocalConnection conn = null;
            if (server != null)
            {
                // Messages of an older connection are dropped; a loss reported by the server ends this one.
                conn = new LocalConnection(server, (type, data) => { if (Current == conn) Enqueue(type, data); }, reason => { if (Replace(conn, null)) EnqueueLost(reason); });
                lock (sync)
                {
                    connection = conn;
                }
                if (!server.Accept(conn))
                {
                    Replace(conn, null);
                    conn = null;
                }
            }
            var result = new SFSObject();
            result.PutBool("success", conn != null);
            Enqueue(SFSEvent.CONNECTION, result);
        }

        public void Disconnect() => Close("manual");

        /// <summary>Drops the connection as a network fault would.</summary>
        public void KillConnection() => Close("unknown");

        private void Close(string reason)
        {
            LocalConnection conn = Current;
            if (conn != null && Replace(conn, null))
            {
                conn.CloseFromClient();
                EnqueueLost(reason);
            }
        }

        private void EnqueueLost(string reason)
        {
            var data = new SFSObject();
            data.PutUtfString("reason", reason);
            Enqueue(SFSEvent.CONNECTION_LOST, data);
        }

        private void Enqueue(string type, ISFSObject data)
        {
            if (!ThreadSafeMode)
            {
                Handle(type, data);
                return;
            }
            lock (sync)
            {
                inbox.Enqueue(new KeyValuePair<string, ISFSObject>(type, data));
            }
        }

        /// <summary>Dispatches the events queued so far, on the caller's thread; events they cause wait for the next call.</summary>
        public void ProcessEvents()
        {
            KeyValuePair<string, ISFSObject>[] batch;
            lock (sync)
            {
                batch = inbox.ToArray();
                inbox.Clear();
            }
            foreach (var message in batch)
            {
                Handle(message.Key, message.Value);
            }
        }

        public void Send(IRequest request)
        {
            LocalConnection conn = Current;
            if (conn == null || !conn.IsOpen)
            {
                return;
            }

            Room last = LastJoinedRoom;
            switch (request)
            {
                // Requests reach the server as the same objects the caller built, except that
                // extension parameters are deep-copied. The library serializes every request, so
                // there the sent data never shares objects with the caller's.
                case ExtensionRequest r when r.Parameters is SFSObject p:
                    request = new ExtensionRequest(r.Command, p.DeepCopy(), r.Room);
                    break;
                case JoinRoomRequest r:
                    IsJoining = true;
                    if (r.RoomIdToLeave == null && last != null)
                    {
                        request = new JoinRoomRequest(r.RoomRef, r.Password, last.Id, r.AsSpectator);
                    }
                    break;
                case LeaveRoomRequest r when r.Room == null:
                    request = new LeaveRoomRequest(last);
                    break;
                case SetRoomVariablesRequest r when r.Room == null:
                    request = new SetRoomVariablesRequest(r.Variables, last);
                    break;
                case PublicMessageRequest r when r.Room == null:
                    request = new PublicMessageRequest(r.Message, r.Parameters, last);
                    break;
                case ObjectMessageRequest r when r.Room == null:
                    request = new ObjectMessageRequest(r.Message, last, r.Recipients);
                    break;
            }
            conn.Server.Receive(conn, request);
        }

        public void AddEventListener(string eventType, EventListenerDelegate listener)
        {
            if (!listeners.TryGetValue(eventType, out var list))
            {
                listeners[eventType] = list = new List<EventListenerDelegate>();
            }
            list.Add(listener);
        }

        public void RemoveEventListener(string eventType, EventListenerDelegate listener)
        {
            if (listeners.TryGetValue(eventType, out var list))
            {
                list.Remove(listener);
            }
        }

        public void RemoveAllEventListeners() => listeners.Clear();

        private void Dispatch(string type, Hashtable args)
        {
            if (!listeners.TryGetValue(type, out var list))
            {
                return;
            }
            var evt = new SFSEvent(type, args);
            foreach (EventListenerDelegate listener in list.ToArray())
            {
                listener(evt);
            }
        }

        private void ResetModel()
        {
            users.Clear();
            rooms.Clear();
            MySelf = null;
            LastJoinedRoom = null;
            CurrentZone = null;
            IsJoining = false;
        }

        private SFSUser ReadUser(ISFSObject desc)
        {
            int id = desc.GetInt("id");
            if (!users.TryGetValue(id, out var user))
            {
                users[id] = user = new SFSUser(id, desc.GetUtfString("name"), MySelf != null && MySelf.Id == id);
            }
            foreach (UserVariable v in Wire.ReadVars(desc.GetSFSArray("vars"), false))
            {
                user.SetVariable(v);
            }
            return user;
        }

        private SFSRoom ReadRoom(ISFSObject desc)
        {
            int id = desc.GetInt("id");
            var room = rooms.FirstOrDefault(r => r.Id == id);
            if (room == null)
            {
                rooms.Add(room = new SFSRoom(id, desc.GetUtfString("name")));
            }
            room.Name = desc.GetUtfString("name");
            room.IsGame = desc.GetBool("isGame");
            room.MaxUsers = desc.GetInt("maxUsers");
            List<UserVariable> vars = Wire.ReadVars(desc.GetSFSArray("vars"), true);
            // A description names all the room's variables: one it leaves out has gone meanwhile.
            foreach (RoomVariable gone in room.GetVariables().Where(o => vars.All(v => v.Name != o.Name)))
            {
                room.SetVariable(new SFSRoomVariable(gone.Name, null));
            }
            foreach (UserVariable v in vars)
            {
                room.SetVariable((RoomVariable)v);
            }
            if (desc.ContainsKey("users"))
            {
                foreach (ISFSObject u in desc.GetSFSArray("users"))
                {
                    room.AddUser(ReadUser(u));
                }
            }
            return room;
        }

        private SFSRoom RoomOf(ISFSObject data) => rooms.FirstOrDefault(r => r.Id == data.GetInt("roomId"));

        /// <summary>Applies a server message to the local model, then dispatches its event with the Params the API gives.</summary>
        private void Handle(string type, ISFSObject data)
        {
            var args = new Hashtable();
            SFSRoom room = rooms.FirstOrDefault(r => r.Id == data.GetInt("roomId"));
            switch (type)
            {
                case "connection":
                    args["success"] = data.GetBool("success");
                    break;
                case "connectionLost":
                    ResetModel();
                    args["reason"] = data.GetUtfString("reason");
                    break;
                case "login":
                    ResetModel();
                    CurrentZone = data.GetUtfString("zone");
                    ISFSObject me = data.GetSFSObject("user");
                    MySelf = users[me.GetInt("id")] = new SFSUser(me.GetInt("id"), me.GetUtfString("name"), true);
                    args["user"] = ReadUser(me);
                    args["data"] = data.GetSFSObject("data") ?? new SFSObject();
                    foreach (ISFSObject r in data.GetSFSArray("rooms"))
                    {
                        ReadRoom(r);
                    }
                    break;
                case "loginError":
                case "roomJoinError":
                case "roomCreationError":
                    IsJoining &= type != SFSEvent.ROOM_JOIN_ERROR;
                    args["errorMessage"] = Util.SFSErrorCodes.GetErrorMessage(data.GetInt("errorCode"), data.GetUtfString("errorMessage"));
                    args["errorCode"] = (short)data.GetInt("errorCode");
                    break;
                case "logout":
                    ResetModel();
                    args["zoneName"] = data.GetUtfString("zone");
                    break;
                case "roomAdd":
                    args["room"] = ReadRoom(data.GetSFSObject("room"));
                    break;
                case "roomRemove":
                case "userEnterRoom":
                case "userExitRoom":
                    if (room == null)
                    {
                        return;
                    }
                    args["room"] = room;
                    if (type == SFSEvent.ROOM_REMOVE)
                    {
                        rooms.Remove(room);
                        break;
                    }
                    SFSUser user = ReadUser(data.GetSFSObject("user"));
                    args["user"] = user;
                    if (type == SFSEvent.USER_ENTER_ROOM)
                    {
                        room.AddUser(user);
                        break;
                    }
                    room.RemoveUser(user);
                    room.IsJoined &= !user.IsItMe;
                    break;
                case "roomJoin":
                    room = ReadRoom(data.GetSFSObject("room"));
                    room.IsJoined = true;
                    // The joined room moves to the end of the list, so LastJoinedRoom follows the join order.
                    rooms.Remove(room);
                    rooms.Add(room);
                    IsJoining = false;
                    LastJoinedRoom = room;
                    args["room"] = room;
                    break;
                case "userVariablesUpdate":
                case "roomVariablesUpdate":
                    bool roomVars = type == SFSEvent.ROOM_VARIABLES_UPDATE;
                    SFSUser target = null;
                    if (roomVars ? room == null : !users.TryGetValue(data.GetInt("userId"), out target))
                    {
                        return;
                    }
                    var changed = new ArrayList();
                    foreach (UserVariable v in Wire.ReadVars(data.GetSFSArray("vars"), roomVars))
                    {
                        if (roomVars)
                        {
                            room.SetVariable((RoomVariable)v);
                        }
                        else
                        {
                            target.SetVariable(v);
                        }
                        changed.Add(v.Name);
                    }
                    args[roomVars ? "room" : "user"] = roomVars ? room : target;
                    args["changedVars"] = changed;
                    break;
                case "objectMessage":
                    args["sender"] = users.TryGetValue(data.GetInt("senderId"), out var from) ? from : null;
                    args["message"] = (SFSObject)data.GetSFSObject("message");
                    break;
                case "publicMessage":
                case "adminMessage":
                case "moderatorMessage":
                    ISFSObject s = data.GetSFSObject("sender");
                    // A sender given as a description becomes a new SFSUser that is not stored in
                    // the model and has IsItMe false even for one's own message, unlike the
                    // library, whose sender is the user it already holds; only a senderId finds
                    // the model's user.
                    args["sender"] = s != null ? new SFSUser(s.GetInt("id"), s.GetUtfString("name")) : users.TryGetValue(data.GetInt("senderId"), out var sender) ? sender : null;
                    args["message"] = data.GetUtfString("message");
                    args["data"] = data.GetSFSObject("data");
                    if (type == SFSEvent.PUBLIC_MESSAGE)
                    {
                        args["room"] = room;
                    }
                    break;
                case "extensionResponse":
                    args["cmd"] = data.GetUtfString("cmd");
                    args["params"] = (SFSObject)data.GetSFSObject("params") ?? new SFSObject();
                    if (data.ContainsKey("roomId"))
                    {
                        args["sourceRoom"] = data.GetInt("roomId");
                    }
                    break;
                default:
                    // Custom events a server sends (e.g. "BATTLE_ABORT_LOADING") pass their data's keys as Params.
                    foreach (string key in data.GetKeys())
                    {
                        args[key] = data.GetData(key).Data;
                    }
                    break;
            }
            var last = LastJoinedRoom as SFSRoom;
            if (last == null || !last.IsJoined || !rooms.Contains(last))
            {
                LastJoinedRoom = rooms.LastOrDefault(r => r.IsJoined);
            }
            Dispatch(type, args);
        }
    }
}
