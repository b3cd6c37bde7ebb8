// Stands in for the game's SmartFox server: the table of extension commands and what a handler is given.
using System;
using System.Collections.Generic;
using Sfs2X.Entities.Data;

namespace GameServerStandIn
{
    /// <summary>Computes the answer to one extension request; null sends no answer.</summary>
    public delegate SFSObject CommandHandler(CommandContext ctx);

    public class CommandContext
    {
        public ServerHost Host { get; internal set; }
        public GameEndpoint Server { get; internal set; }
        public string Command { get; internal set; }
        public ISFSObject Params { get; internal set; }
        public ServerUser User { get; internal set; }
        /// <summary>Null in the Login zone, where nobody is logged into an account.</summary>
        public Account Account => User.Account;
        /// <summary>The room the request was sent to, or null for the zone.</summary>
        public ServerRoom Room { get; internal set; }

        public static SFSObject Result(string code, string message)
        {
            var res = new SFSObject();
            res.PutUtfString("RESULT_CODE", code);
            res.PutUtfString("RESULT_MESSAGE", message);
            return res;
        }

        public static SFSObject Ok(string message = "") => Result("OK", message);
    }

    public class CommandTable
    {
        private readonly Dictionary<string, CommandHandler> handlers = new Dictionary<string, CommandHandler>();

        /// <summary>A zone-level command, answered wherever it is sent.</summary>
        public void Register(string command, CommandHandler handler) => handlers[Key(null, command)] = handler;

        /// <summary>A command of the room extension with this id (RoomExtension.Id in RoomSettings).</summary>
        public void Register(string extensionId, string command, CommandHandler handler) => handlers[Key(extensionId, command)] = handler;

        /// <summary>The room's extension answers first, then the zone's.</summary>
        public CommandHandler Find(string extensionId, string command)
        {
            if (extensionId != null && handlers.TryGetValue(Key(extensionId, command), out var h))
            {
                return h;
            }
            return handlers.TryGetValue(Key(null, command), out h) ? h : null;
        }

        private static string Key(string extensionId, string command) => (extensionId ?? "") + "/" + command;
    }
}
