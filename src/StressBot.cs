using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using System.Collections.Generic;

/// <summary>
/// One simulated player with its own server connection: connects to one of the servers, logs into
/// the game zone (registering the account first if the server does not know it), joins a room and
/// then keeps acting like a player: walking, shrugging and, depending on its role, chatting or
/// changing rooms. Every attempt and success is counted on the StressBotManager above it.
/// </summary>
public class StressBot : MonoBehaviour
{
    private const string RegistrationCommand = "USER_REGISTRATION";

    /// <summary>
    /// The login error for a user name the server does not recognise (see StressBotManager).
    /// </summary>
    private const short ErrorNotRecognised = 2;

    private static readonly string[] ChatLines = { "Hello!", "Anyone around?", "Nice day for it.", "Off to explore." };

    /// <summary>
    /// Seconds between two actions, picked at random in this range.
    /// </summary>
    [SerializeField]
    private float minActionInterval = 2f;
    [SerializeField]
    private float maxActionInterval = 5f;

    /// <summary>
    /// How far a walk may take the bot from the room's origin, in each direction.
    /// </summary>
    [SerializeField]
    private float walkRange = 10f;

    private string username;
    private string password;
    private StressBotData data;
    private StressBotManager manager;
    private SmartFox smartFox;

    private bool chats;
    private bool changesRooms;
    private bool triedRegistering;
    private bool loginAfterLogout;
    private float nextActionTime;

    /// <summary>
    /// Roles are handed out by chance: chatPercent and roomPercent are the percentages (0-100) of
    /// bots that chat and that change rooms.
    /// </summary>
    public void Initialize(string username, string password, StressBotData data)
    {
        this.username = username;
        this.password = password;
        this.data = data;
        manager = GetComponentInParent<StressBotManager>();

        chats = Random.value * 100f < data.chatPercent;
        changesRooms = Random.value * 100f < data.roomPercent;

        smartFox = new SmartFox();
        smartFox.AddEventListener(SFSEvent.CONNECTION, OnConnection);
        smartFox.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
        smartFox.AddEventListener(SFSEvent.LOGIN, OnLogin);
        smartFox.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
        smartFox.AddEventListener(SFSEvent.LOGOUT, OnLogout);
        smartFox.AddEventListener(SFSEvent.ROOM_JOIN, OnRoomJoin);
        smartFox.AddEventListener(SFSEvent.ROOM_JOIN_ERROR, OnRoomJoinError);
        smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnExtensionResponse);

        Connect();
    }

    private void Connect()
    {
        if (data.servers == null || data.servers.Count == 0)
        {
            Debug.LogError("[StressBot] " + username + ": no servers to connect to");
            return;
        }

        GameServer server = data.servers[Random.Range(0, data.servers.Count)];
        Count("connect_attempt");
        smartFox.Connect(server.host, server.port);
    }

    private void Update()
    {
        if (smartFox == null)
        {
            return;
        }

        smartFox.ProcessEvents();

        if (smartFox.LastJoinedRoom != null && Time.time >= nextActionTime)
        {
            DoRandomAction();
            ScheduleNextAction();
        }
    }

    private void OnDestroy()
    {
        if (smartFox != null)
        {
            smartFox.RemoveAllEventListeners();
            if (smartFox.IsConnected)
            {
                smartFox.Disconnect();
            }
        }
    }

    #region Connection and login

    private void OnConnection(BaseEvent evt)
    {
        if (!(bool)evt.Params["success"])
        {
            Debug.LogError("[StressBot] " + username + ": could not connect");
            return;
        }

        Count("connect");
        LoginToGameZone();
    }

    private void OnConnectionLost(BaseEvent evt)
    {
        Debug.LogWarning("[StressBot] " + username + ": connection lost (" + evt.Params["reason"] + ")");
    }

    private void LoginToGameZone()
    {
        Count("login_attempt");
        smartFox.Send(new LoginRequest(username, password, GameCore.GameZone));
    }

    private void OnLogin(BaseEvent evt)
    {
        if (smartFox.CurrentZone == GameCore.LoginZone)
        {
            // Only a registration brings the bot into the Login zone.
            Register();
            return;
        }

        Count("login");
        JoinRandomRoom();
    }

    /// <summary>
    /// An unknown user is registered once, through the Login zone; any other refusal ends the bot.
    /// </summary>
    private void OnLoginError(BaseEvent evt)
    {
        short errorCode = (short)evt.Params["errorCode"];
        if (errorCode == ErrorNotRecognised && !triedRegistering)
        {
            triedRegistering = true;
            smartFox.Send(new LoginRequest(string.Empty, string.Empty, GameCore.LoginZone));
            return;
        }

        Debug.LogError("[StressBot] " + username + ": login refused (" + errorCode + "): " + evt.Params["errorMessage"]);
    }

    private void Register()
    {
        Count("register_attempt");

        ISFSObject vars = new SFSObject();
        vars.PutUtfString("USERNAME", username);
        vars.PutUtfString("CHARACTERNAME", username);
        vars.PutUtfString("PASSWORD", password);
        vars.PutUtfString("CPASSWORD", password);
        vars.PutUtfString("EMAIL", username + "@bots.invalid");
        vars.PutUtfString("GENDER", "M");
        vars.PutUtfString("AVATAR", AvatarConfig.CreateDefault(true).ToString());
        vars.PutInt("AGE", 18);
        smartFox.Send(new ExtensionRequest(RegistrationCommand, vars));
    }

    private void OnExtensionResponse(BaseEvent evt)
    {
        if ((string)evt.Params["cmd"] != RegistrationCommand)
        {
            return;
        }

        ISFSObject result = (ISFSObject)evt.Params["params"];
        if (result.GetUtfString("RESULT_CODE") != "OK")
        {
            Debug.LogError("[StressBot] " + username + ": registration refused: " + result.GetUtfString("RESULT_MESSAGE"));
            return;
        }

        Count("register");
        // Out of the Login zone first; the game zone login follows the logout.
        loginAfterLogout = true;
        smartFox.Send(new LogoutRequest());
    }

    private void OnLogout(BaseEvent evt)
    {
        if (loginAfterLogout)
        {
            loginAfterLogout = false;
            LoginToGameZone();
        }
    }

    #endregion

    #region Rooms

    /// <summary>
    /// Joins one of the rooms whose name starts with the room prefix, other than the current one.
    /// </summary>
    private void JoinRandomRoom()
    {
        Room current = smartFox.LastJoinedRoom;
        List<Room> candidates = smartFox.RoomList.FindAll(r => r.Name.StartsWith(data.roomPrefix) && r != current);
        if (candidates.Count == 0)
        {
            Debug.LogWarning("[StressBot] " + username + ": no room starting with " + data.roomPrefix + " to join");
            return;
        }

        Room room = candidates[Random.Range(0, candidates.Count)];
        Count("room_attempt");
        smartFox.Send(new JoinRoomRequest(room.Name, null, current != null ? (int?)current.Id : null, false));
    }

    /// <summary>
    /// Sets what the player's own client sets on entering a room: other clients show a player only once its
    /// spawn point is set, here at the room's origin.
    /// </summary>
    private void OnRoomJoin(BaseEvent evt)
    {
        Count("room");
        List<UserVariable> spawn = new List<UserVariable>();
        spawn.Add(new SFSUserVariable("x", 0.0));
        spawn.Add(new SFSUserVariable("y", 0.0));
        spawn.Add(new SFSUserVariable("z", 0.0));
        spawn.Add(new SFSUserVariable("rot", 0.0));
        spawn.Add(new SFSUserVariable("spawnPointSet", true));
        spawn.Add(new SFSUserVariable("battling", false));
        smartFox.Send(new SetUserVariablesRequest(spawn));
        ScheduleNextAction();
    }

    private void OnRoomJoinError(BaseEvent evt)
    {
        Debug.LogWarning("[StressBot] " + username + ": could not join a room: " + evt.Params["errorMessage"]);
    }

    #endregion

    #region Actions

    private void ScheduleNextAction()
    {
        nextActionTime = Time.time + Random.Range(minActionInterval, maxActionInterval);
    }

    /// <summary>
    /// Walking is the usual action; a chatter talks one time in four, a room changer moves on one
    /// time in ten, and every bot shrugs now and then.
    /// </summary>
    private void DoRandomAction()
    {
        float roll = Random.value;
        if (changesRooms && roll < 0.1f)
        {
            JoinRandomRoom();
        }
        else if (chats && roll < 0.35f)
        {
            smartFox.Send(new PublicMessageRequest("TLK " + ChatLines[Random.Range(0, ChatLines.Length)]));
            Count("chat");
        }
        else if (roll < 0.45f)
        {
            smartFox.Send(new PublicMessageRequest("EMO:SHRUG"));
            Count("shrug");
        }
        else
        {
            Walk();
        }
    }

    /// <summary>
    /// Sends a walk target the way the player's own client does: x, y and z as user variables.
    /// </summary>
    private void Walk()
    {
        List<UserVariable> target = new List<UserVariable>();
        target.Add(new SFSUserVariable("x", (double)Random.Range(-walkRange, walkRange)));
        target.Add(new SFSUserVariable("y", 0.0));
        target.Add(new SFSUserVariable("z", (double)Random.Range(-walkRange, walkRange)));
        smartFox.Send(new SetUserVariablesRequest(target));
        Count("move");
    }

    #endregion

    private void Count(string type)
    {
        if (manager != null)
        {
            manager.actionCount(type);
        }
    }
}
