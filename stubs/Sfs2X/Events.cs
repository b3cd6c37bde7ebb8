// Stands in for the SmartFox 2X client API: events, their names and their parameters.
using System.Collections;
using System.Linq;

namespace Sfs2X.Core
{
    public delegate void EventListenerDelegate(BaseEvent evt);

    public class BaseEvent
    {
        public BaseEvent(string type, IDictionary args)
        {
            Type = type;
            Params = args ?? new Hashtable();
        }

        public string Type { get; set; }
        public IDictionary Params { get; set; }

        public override string ToString() => Type + " [" + string.Join(", ", Params.Keys.Cast<object>().Select(k => k + "=" + Params[k])) + "]";
    }

    public class SFSEvent : BaseEvent
    {
        public SFSEvent(string type, IDictionary args) : base(type, args)
        {
        }

        public static readonly string EXTENSION_RESPONSE = "extensionResponse";          // "cmd" (string), "params" (SFSObject), "room" (SFSRoom, when from a room)
        public static readonly string ROOM_VARIABLES_UPDATE = "roomVariablesUpdate";     // "room" (SFSRoom), "changedVars" (ArrayList of names)
        public static readonly string USER_VARIABLES_UPDATE = "userVariablesUpdate";     // "user" (SFSUser), "changedVars" (ArrayList of names)
        public static readonly string CONNECTION = "connection";                         // "success" (bool)
        public static readonly string CONNECTION_LOST = "connectionLost";                // "reason" (string)
        public static readonly string LOGIN = "login";                                   // "user" (SFSUser), "data" (SFSObject)
        public static readonly string LOGIN_ERROR = "loginError";                        // "errorMessage" (string), "errorCode" (short)
        public static readonly string LOGOUT = "logout";
        public static readonly string ROOM_JOIN = "roomJoin";                            // "room" (SFSRoom)
        public static readonly string ROOM_JOIN_ERROR = "roomJoinError";                 // "errorMessage", "errorCode"
        public static readonly string ROOM_ADD = "roomAdd";                              // "room"
        public static readonly string ROOM_REMOVE = "roomRemove";                        // "room"
        public static readonly string ROOM_CREATION_ERROR = "roomCreationError";         // "errorMessage", "errorCode"
        public static readonly string USER_ENTER_ROOM = "userEnterRoom";                 // "user", "room"
        public static readonly string USER_EXIT_ROOM = "userExitRoom";                   // "user", "room"
        public static readonly string PUBLIC_MESSAGE = "publicMessage";                  // "room", "sender" (SFSUser), "message", "data"
        public static readonly string OBJECT_MESSAGE = "objectMessage";                  // "message" (SFSObject), "sender" (SFSUser)
        public static readonly string ADMIN_MESSAGE = "adminMessage";                    // "sender", "message", "data"
        public static readonly string MODERATOR_MESSAGE = "moderatorMessage";            // "sender", "message", "data"
    }
}
