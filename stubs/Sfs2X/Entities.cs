// Stands in for the SmartFox 2X client API: users, rooms and their variables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Sfs2X.Entities.Data;

namespace Sfs2X.Entities.Variables
{
    public enum VariableType
    {
        NULL = 0,
        BOOL = 1,
        INT = 2,
        DOUBLE = 3,
        STRING = 4,
        OBJECT = 5,
        ARRAY = 6
    }

    public interface UserVariable
    {
        string Name { get; }
        VariableType Type { get; }
        object Value { get; }

        bool IsNull();
        bool GetBoolValue();
        int GetIntValue();
        double GetDoubleValue();
        string GetStringValue();
        ISFSObject GetSFSObjectValue();
        ISFSArray GetSFSArrayValue();
    }

    /// <summary>
    /// The library's RoomVariable adds members of its own, such as IsPrivate and IsPersistent; in
    /// this stub it adds none, so a room variable carries only what a user variable does.
    /// </summary>
    public interface RoomVariable : UserVariable
    {
    }

    public class SFSUserVariable : UserVariable
    {
        /// <summary>The type follows the value: bool, whole numbers (INT), other numbers (DOUBLE), string, SFSObject, SFSArray or null.</summary>
        public SFSUserVariable(string name, object val) : this(name, val, -1) { }

        /// <summary>With a type of -1 the type follows the value; otherwise the value is converted to the given type.</summary>
        public SFSUserVariable(string name, object val, int type)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("A variable needs a name");
            }
            Name = name;
            Type = type < 0 ? TypeOf(val) : (VariableType)type;
            Value = Convert(val, Type);
        }

        public string Name { get; }
        public VariableType Type { get; }
        public object Value { get; }

        public bool IsNull() => Type == VariableType.NULL;
        public bool GetBoolValue() => Value is bool b ? b : Value != null && System.Convert.ToBoolean(Value, CultureInfo.InvariantCulture);
        public int GetIntValue() => Value == null ? 0 : System.Convert.ToInt32(Value, CultureInfo.InvariantCulture);
        public double GetDoubleValue() => Value == null ? 0 : System.Convert.ToDouble(Value, CultureInfo.InvariantCulture);
        public string GetStringValue() => Value == null ? null : System.Convert.ToString(Value, CultureInfo.InvariantCulture);
        public ISFSObject GetSFSObjectValue() => Value as ISFSObject;
        public ISFSArray GetSFSArrayValue() => Value as ISFSArray;

        public static VariableType TypeOf(object val)
        {
            switch (val)
            {
                case null: return VariableType.NULL;
                case bool _: return VariableType.BOOL;
                case int _: case short _: case byte _: case long _: return VariableType.INT;
                case float _: case double _: case decimal _: return VariableType.DOUBLE;
                case string _: return VariableType.STRING;
                case ISFSObject _: return VariableType.OBJECT;
                case ISFSArray _: return VariableType.ARRAY;
            }
            throw new ArgumentException("Unsupported variable value: " + val.GetType().Name);
        }

        private static object Convert(object val, VariableType type)
        {
            if (val == null)
            {
                return null;
            }
            switch (type)
            {
                case VariableType.BOOL: return System.Convert.ToBoolean(val, CultureInfo.InvariantCulture);
                case VariableType.INT: return System.Convert.ToInt32(val, CultureInfo.InvariantCulture);
                case VariableType.DOUBLE: return System.Convert.ToDouble(val, CultureInfo.InvariantCulture);
                case VariableType.STRING: return System.Convert.ToString(val, CultureInfo.InvariantCulture);
                case VariableType.OBJECT: return (ISFSObject)val;
                case VariableType.ARRAY: return (ISFSArray)val;
                default: return null;
            }
        }

        public override string ToString() => "[Var: " + Name + ", type: " + Type + ", value: " + Value + "]";
    }

    public class SFSRoomVariable : SFSUserVariable, RoomVariable
    {
        public SFSRoomVariable(string name, object val) : base(name, val) { }
        public SFSRoomVariable(string name, object val, int type) : base(name, val, type) { }
    }
}

namespace Sfs2X.Entities
{
    using Sfs2X.Entities.Variables;

    /// <summary>
    /// Only part of the library's User appears here: the library also gives members such as
    /// PlayerId, IsPlayer and IsSpectator, which this stub lacks.
    /// </summary>
    public interface User
    {
        int Id { get; }
        string Name { get; }
        bool IsItMe { get; }

        UserVariable GetVariable(string varName);
        List<UserVariable> GetVariables();
        bool ContainsVariable(string name);
    }

    public class SFSUser : User
    {
        private readonly Dictionary<string, UserVariable> variables = new Dictionary<string, UserVariable>();

        public SFSUser(int id, string name, bool isItMe = false)
        {
            Id = id;
            Name = name;
            IsItMe = isItMe;
        }

        public int Id { get; }
        public string Name { get; }
        public bool IsItMe { get; }

        public UserVariable GetVariable(string varName) => variables.TryGetValue(varName, out var v) ? v : null;
        public List<UserVariable> GetVariables() => variables.Values.ToList();
        public bool ContainsVariable(string name) => variables.ContainsKey(name);

        /// <summary>A null-typed variable removes the variable, as the server's updates do.</summary>
        public void SetVariable(UserVariable v)
        {
            if (v.IsNull())
            {
                variables.Remove(v.Name);
            }
            else
            {
                variables[v.Name] = v;
            }
        }

        public override string ToString() => "[User: " + Name + ", Id: " + Id + "]";
    }

    /// <summary>
    /// Likewise only part of the library's Room: members such as GroupId, IsPasswordProtected and
    /// SpectatorCount exist in the library but not in this stub.
    /// </summary>
    public interface Room
    {
        int Id { get; }
        string Name { get; set; }
        List<User> UserList { get; }

        User GetUserById(int id);
        List<RoomVariable> GetVariables();
        RoomVariable GetVariable(string name);
        bool ContainsVariable(string name);
    }

    public class SFSRoom : Room
    {
        private readonly List<User> users = new List<User>();
        private readonly Dictionary<string, RoomVariable> variables = new Dictionary<string, RoomVariable>();

        public SFSRoom(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }
        public string Name { get; set; }
        public bool IsGame { get; set; }
        public bool IsJoined { get; set; }
        public int MaxUsers { get; set; }
        public int UserCount => users.Count;
        public List<User> UserList => users.ToList();

        public User GetUserById(int id) => users.FirstOrDefault(u => u.Id == id);
        public User GetUserByName(string name) => users.FirstOrDefault(u => u.Name == name);
        public bool ContainsUser(User user) => user != null && users.Any(u => u.Id == user.Id);
        public List<RoomVariable> GetVariables() => variables.Values.ToList();
        public RoomVariable GetVariable(string name) => variables.TryGetValue(name, out var v) ? v : null;
        public bool ContainsVariable(string name) => variables.ContainsKey(name);

        public void AddUser(User user)
        {
            if (!ContainsUser(user))
            {
                users.Add(user);
            }
        }

        public void RemoveUser(User user) => users.RemoveAll(u => u.Id == user.Id);

        public void SetVariable(RoomVariable v)
        {
            if (v.IsNull())
            {
                variables.Remove(v.Name);
            }
            else
            {
                variables[v.Name] = v;
            }
        }

        public override string ToString() => "[Room: " + Name + ", Id: " + Id + "]";
    }
}
