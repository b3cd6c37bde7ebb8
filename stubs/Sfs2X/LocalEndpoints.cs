// Stands in for the SmartFox 2X client API: the transport, here an in-process link to a server registered at host:port.
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;

namespace Sfs2X.Util
{
    /// <summary>A server that SmartFox.Connect can reach in this process.</summary>
    public interface ILocalServer
    {
        /// <summary>False refuses the connection.</summary>
        bool Accept(LocalConnection connection);
        void Receive(LocalConnection connection, IRequest request);
        /// <summary>The client closed the connection.</summary>
        void Closed(LocalConnection connection);
    }

    /// <summary>One client's link to a local server. The server sends messages that the client queues.</summary>
    public sealed class LocalConnection
    {
        private readonly Action<string, ISFSObject> deliver;
        private readonly Action<string> lost;

        internal LocalConnection(ILocalServer server, Action<string, ISFSObject> deliver, Action<string> lost)
        {
            Server = server;
            this.deliver = deliver;
            this.lost = lost;
            IsOpen = true;
        }

        public ILocalServer Server { get; }
        public bool IsOpen { get; private set; }
        /// <summary>The server's own state for this connection.</summary>
        public object Session { get; set; }

        /// <summary>Sends a message (an SFSEvent name and its data) to the client; the data is copied, as over a wire.</summary>
        public void Send(string message, SFSObject data)
        {
            if (IsOpen)
            {
                deliver(message, (data ?? new SFSObject()).DeepCopy());
            }
        }

        /// <summary>The server drops the connection; the client gets CONNECTION_LOST with the reason.</summary>
        public void Close(string reason)
        {
            if (IsOpen)
            {
                IsOpen = false;
                lost(reason);
            }
        }

        internal void CloseFromClient()
        {
            if (IsOpen)
            {
                IsOpen = false;
                Server.Closed(this);
            }
        }
    }

    public static class LocalEndpoints
    {
        private static readonly Dictionary<string, ILocalServer> servers = new Dictionary<string, ILocalServer>();

        private static string Key(string host, int port)
        {
            host = (host ?? "").Trim().ToLowerInvariant();
            return (host == "localhost" ? "127.0.0.1" : host) + ":" + port;
        }

        public static void Register(string host, int port, ILocalServer server)
        {
            lock (servers)
            {
                servers[Key(host, port)] = server;
            }
        }

        public static void Unregister(string host, int port, ILocalServer server)
        {
            lock (servers)
            {
                if (servers.TryGetValue(Key(host, port), out var s) && s == server)
                {
                    servers.Remove(Key(host, port));
                }
            }
        }

        public static ILocalServer Find(string host, int port)
        {
            lock (servers)
            {
                return servers.TryGetValue(Key(host, port), out var s) ? s : null;
            }
        }
    }

    /// <summary>How users, rooms and variables travel in messages between a local server and the client.</summary>
    public static class Wire
    {
        public static SFSArray Vars(IEnumerable<UserVariable> vars)
        {
            var arr = new SFSArray();
            foreach (UserVariable v in vars ?? Enumerable.Empty<UserVariable>())
            {
                var o = new SFSObject();
                o.PutUtfString("n", v.Name);
                o.PutInt("t", (int)v.Type);
                o.Put("v", SFSDataWrapper.Of(v.Value));
                arr.AddSFSObject(o);
            }
            return arr;
        }

        public static List<UserVariable> ReadVars(ISFSArray arr, bool roomVars)
        {
            var list = new List<UserVariable>();
            foreach (ISFSObject o in arr ?? new SFSArray())
            {
                object val = o.GetData("v")?.Data;
                int type = o.GetInt("t");
                list.Add(roomVars ? new SFSRoomVariable(o.GetUtfString("n"), val, type) : new SFSUserVariable(o.GetUtfString("n"), val, type));
            }
            return list;
        }

        public static SFSObject User(int id, string name, IEnumerable<UserVariable> vars)
        {
            var o = new SFSObject();
            o.PutInt("id", id);
            o.PutUtfString("name", name);
            o.PutSFSArray("vars", Vars(vars));
            return o;
        }

        /// <summary>users is null when only the room's description travels (room lists), not its occupants.</summary>
        public static SFSObject Room(int id, string name, bool isGame, int maxUsers, IEnumerable<UserVariable> vars, IEnumerable<SFSObject> users)
        {
            var o = new SFSObject();
            o.PutInt("id", id);
            o.PutUtfString("name", name);
            o.PutBool("isGame", isGame);
            o.PutInt("maxUsers", maxUsers);
            o.PutSFSArray("vars", Vars(vars));
            if (users != null)
            {
                var arr = new SFSArray();
                foreach (SFSObject u in users)
                {
                    arr.AddSFSObject(u);
                }
                o.PutSFSArray("users", arr);
            }
            return o;
        }
    }
}
