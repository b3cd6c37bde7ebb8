// Declarations of the members that src/ calls on this outside library, as the callers use them. Every body here is a placeholder: a stand-in in stubs/ must give each one working behaviour (see shared/PLAN.md); none may be left as a placeholder.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Sfs2X.Util
{
}

namespace Sfs2X.Core
{
    public delegate void EventListenerDelegate(BaseEvent evt);
    public class BaseEvent
    {
        public IDictionary Params { get; set; }

        public override string ToString() => null;
    }

    public class SFSEvent : BaseEvent
    {
        public static readonly string EXTENSION_RESPONSE = "extensionResponse";
        public static readonly string ROOM_VARIABLES_UPDATE = "roomVariablesUpdate";
        public static readonly string USER_VARIABLES_UPDATE = "userVariablesUpdate";
        // Used by GameCore (written in this project): Params as the SmartFox 2X client gives them.
        public static readonly string CONNECTION = "connection";                // "success" (bool)
        public static readonly string CONNECTION_LOST = "connectionLost";       // "reason" (string)
        public static readonly string LOGIN = "login";                          // "user" (SFSUser), "data" (SFSObject)
        public static readonly string LOGIN_ERROR = "loginError";               // "errorMessage" (string), "errorCode" (short)
        public static readonly string LOGOUT = "logout";
        public static readonly string ROOM_JOIN = "roomJoin";                   // "room" (SFSRoom)
        public static readonly string ROOM_JOIN_ERROR = "roomJoinError";        // "errorMessage", "errorCode"
        public static readonly string ROOM_ADD = "roomAdd";                     // "room"
        public static readonly string ROOM_CREATION_ERROR = "roomCreationError"; // "errorMessage", "errorCode"
        public static readonly string USER_ENTER_ROOM = "userEnterRoom";        // "user", "room"
        public static readonly string USER_EXIT_ROOM = "userExitRoom";          // "user", "room"
        public static readonly string PUBLIC_MESSAGE = "publicMessage";         // "room", "sender" (SFSUser), "message", "data"
        public static readonly string ADMIN_MESSAGE = "adminMessage";           // "sender", "message", "data"
        public static readonly string MODERATOR_MESSAGE = "moderatorMessage";   // "sender", "message", "data"
    }
}

namespace Sfs2X.Entities.Data
{
    public class SFSDataWrapper
    {
        public object Data => null;
    }

    public interface ISFSObject
    {
        bool ContainsKey(string key);
        string[] GetKeys();
        SFSDataWrapper GetData(string key);
        bool GetBool(string key);
        int GetInt(string key);
        float GetFloat(string key);
        string GetUtfString(string key);
        int[] GetIntArray(string key);
        string[] GetUtfStringArray(string key);
        ISFSArray GetSFSArray(string key);
        ISFSObject GetSFSObject(string key);
        void PutBool(string key, bool val);
        void PutInt(string key, int val);
        void PutUtfString(string key, string val);
        void PutUtfStringArray(string key, string[] val);
        void PutSFSArray(string key, ISFSArray val);
        void PutSFSObject(string key, ISFSObject val);
    }

    public class SFSObject : ISFSObject
    {
        public SFSObject()
        {
        }

        public bool ContainsKey(string key) => false;
        public string[] GetKeys() => null;
        public SFSDataWrapper GetData(string key) => null;
        public bool GetBool(string key) => false;
        public int GetInt(string key) => 0;
        public float GetFloat(string key) => 0;
        public string GetUtfString(string key) => null;
        public int[] GetIntArray(string key) => null;
        public string[] GetUtfStringArray(string key) => null;
        public ISFSArray GetSFSArray(string key) => null;
        public ISFSObject GetSFSObject(string key) => null;
        public void PutBool(string key, bool val)
        {
        }

        public void PutInt(string key, int val)
        {
        }

        public void PutUtfString(string key, string val)
        {
        }

        public void PutUtfStringArray(string key, string[] val)
        {
        }

        public void PutSFSArray(string key, ISFSArray val)
        {
        }

        public void PutSFSObject(string key, ISFSObject val)
        {
        }
    }

    public interface ISFSArray : ICollection, IEnumerable
    {
        object RemoveElementAt(int index);
        int Size();
        void AddSFSObject(ISFSObject val);
        string GetUtfString(int index);
        ISFSObject GetSFSObject(int index);
    }

    public class SFSArray : ISFSArray
    {
        public SFSArray()
        {
        }

        public object RemoveElementAt(int index) => null;
        public int Size() => 0;
        public int Count => 0;
        public bool IsSynchronized => false;
        public object SyncRoot => null;

        public void CopyTo(Array array, int index)
        {
        }

        public IEnumerator GetEnumerator() => null;
        public void AddSFSObject(ISFSObject val)
        {
        }

        public string GetUtfString(int index) => null;
        public ISFSObject GetSFSObject(int index) => null;
    }
}

namespace Sfs2X.Entities.Variables
{
    public enum VariableType
    {
        BOOL = 1,
        INT = 2,
        STRING = 4
    }

    public interface UserVariable
    {
        string Name { get; }

        bool GetBoolValue();
        int GetIntValue();
        double GetDoubleValue();
        string GetStringValue();
        Sfs2X.Entities.Data.ISFSObject GetSFSObjectValue();
        Sfs2X.Entities.Data.ISFSArray GetSFSArrayValue();
    }

    public interface RoomVariable : UserVariable
    {
    }

    public class SFSUserVariable : UserVariable
    {
        public SFSUserVariable(string name, object val)
        {
        }

        public string Name => null;

        public bool GetBoolValue() => false;
        public int GetIntValue() => 0;
        public double GetDoubleValue() => 0;
        public string GetStringValue() => null;
        public Sfs2X.Entities.Data.ISFSObject GetSFSObjectValue() => null;
        public Sfs2X.Entities.Data.ISFSArray GetSFSArrayValue() => null;
    }

    public class SFSRoomVariable : SFSUserVariable, RoomVariable
    {
        public SFSRoomVariable(string name, object val) : base(name, val)
        {
        }
    }
}

namespace Sfs2X.Entities
{
    using Sfs2X.Entities.Variables;

    public interface User
    {
        int Id { get; }

        string Name { get; }

        bool IsItMe { get; }

        UserVariable GetVariable(string varName);
        bool ContainsVariable(string name);
    }

    public class SFSUser : User
    {
        public int Id => 0;
        public string Name => null;
        public bool IsItMe => false;

        public UserVariable GetVariable(string varName) => null;
        public bool ContainsVariable(string name) => false;
    }

    public interface Room
    {
        string Name { get; set; }

        List<User> UserList { get; }

        User GetUserById(int id);
        List<RoomVariable> GetVariables();
        RoomVariable GetVariable(string name);
    }

    public class SFSRoom : Room
    {
        public string Name { get; set; }
        public List<User> UserList => null;

        public User GetUserById(int id) => null;
        public List<RoomVariable> GetVariables() => null;
        public RoomVariable GetVariable(string name) => null;
    }
}

namespace Sfs2X.Requests
{
    using Sfs2X.Entities;
    using Sfs2X.Entities.Data;
    using Sfs2X.Entities.Variables;

    public interface IRequest
    {
    }

    public abstract class BaseRequest : IRequest
    {
    }

    public class ExtensionRequest : BaseRequest
    {
        public ExtensionRequest(string extCmd, ISFSObject parameters)
        {
        }

        public ExtensionRequest(string extCmd, ISFSObject parameters, Room room)
        {
        }
    }

    public class SetRoomVariablesRequest : BaseRequest
    {
        public SetRoomVariablesRequest(ICollection<RoomVariable> roomVariables, Room room)
        {
        }
    }

    public class SetUserVariablesRequest : BaseRequest
    {
        public SetUserVariablesRequest(ICollection<UserVariable> userVariables)
        {
        }
    }

    public class LoginRequest : BaseRequest
    {
        public LoginRequest(string userName, string password, string zoneName) { }
        public LoginRequest(string userName, string password, string zoneName, ISFSObject parameters) { }
    }

    public class LogoutRequest : BaseRequest
    {
    }

    public class JoinRoomRequest : BaseRequest
    {
        public JoinRoomRequest(object id) { }
        public JoinRoomRequest(object id, string pass, int? roomIdToLeave, bool asSpect) { }
    }

    public class LeaveRoomRequest : BaseRequest
    {
        public LeaveRoomRequest() { }
        public LeaveRoomRequest(Room room) { }
    }

    public class CreateRoomRequest : BaseRequest
    {
        public CreateRoomRequest(RoomSettings settings) { }
        public CreateRoomRequest(RoomSettings settings, bool autoJoin, Room roomToLeave) { }
    }

    public class PublicMessageRequest : BaseRequest
    {
        public PublicMessageRequest(string message) { }
        public PublicMessageRequest(string message, ISFSObject parameters, Room targetRoom) { }
    }

    public class RoomExtension
    {
        public RoomExtension(string id, string className)
        {
        }
    }

    public class RoomSettings
    {
        public RoomSettings(string name)
        {
        }

        public bool IsGame { get; set; }
        public short MaxUsers { get; set; }
        public short MaxVariables { get; set; }
        public List<RoomVariable> Variables { get; set; }
        public RoomExtension Extension { get; set; }
    }
}

namespace Sfs2X
{
    using Sfs2X.Core;
    using Sfs2X.Entities;
    using Sfs2X.Requests;

    public class SmartFox
    {
        // Used by GameCore (written in this project), as the SmartFox 2X client has them.
        public SmartFox() { }
        public SmartFox(bool debug) { }
        public bool ThreadSafeMode { get; set; }
        public void Connect(string host, int port) { }
        public void Disconnect() { }
        public void ProcessEvents() { }  // dispatches the queued events on the caller's (main) thread
        public void RemoveAllEventListeners() { }
        public List<Room> RoomList => null;
        public Room GetRoomByName(string name) => null;
        public Room GetRoomById(int id) => null;
        public bool IsConnected => false;
        public bool IsJoining => false;
        public string CurrentZone => null;
        public User MySelf { get; set; }
        public Room LastJoinedRoom { get; set; }
        public List<Room> JoinedRooms => null;

        public void KillConnection()
        {
        }

        public void Send(IRequest request)
        {
        }

        public void AddEventListener(string eventType, EventListenerDelegate listener)
        {
        }

        public void RemoveEventListener(string eventType, EventListenerDelegate listener)
        {
        }
    }
}