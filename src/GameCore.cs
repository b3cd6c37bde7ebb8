using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;

/// <summary>
/// The client's centre: owns the SmartFox connection and the connection status, logs into the
/// "Login" zone and the game zone, passes the server's room events on to the current room, and
/// holds what the rest of the game asks about the session (servers, version, mechanics, user
/// variables).
///
/// Start-up: InitialiseAndConnect loads the version file, fetches the server list, connects to the
/// chosen server and logs into the Login zone as a guest, then asks the server for its version.
/// The status runs Connecting, Connected, LoggingIn, then LoggedIn, or NeedsUpdate when the
/// server's version is newer than the application's.
///
/// Members that need classes of their own area are in GameCore.*.cs (the avatar, transaction
/// elements).
/// </summary>
public partial class GameCore : Singleton<GameCore>
{
    public const string LoginZone = "Login";
    public const string GameZone = "Aetherlight";

    // User status value of the game zone login's data (USER_STATUS) for an account whose trial ended
    public const string UserStatusTrialEnded = "TRIAL_ENDED";

    // Login error of an account that has not been activated yet
    private const short ErrorNotActivated = 44;

    private const string ServerPrefKey = "GameServer";
    private const string SavedUsernamePrefKey = "SavedUsername";
    private const string SavedPasswordPrefKey = "SavedPassword";

    private const string DefaultRoomKey = "NML_Town";
    private const string DefaultSpawnPointKey = "defaultSpawn";

    // Seconds to wait for the server's version before going on without it
    private const float VersionCheckTimeout = 10f;

    const string stringConnectFailed = "Could not connect to the server.";
    const string stringNoServers = "Could not find a game server.";
    const string stringLogInSuccessful = "Log in successful!";
    const string stringLogInFailed = "Log in failed.";
    const string stringActivationRequired = "Your account is not activated yet. Please follow the instructions in your email.";
    const string stringDisconnected = "Disconnected from the server.";

    #region Events
    public event Action<GameStatus> OnGameStatusUpdate;
    public event Action<string, bool> OnMessageUpdate;
    // The local user's variables changed: the user and the names of the changed variables
    public event Action<User, ArrayList> OnLocalUserVariableUpdate;
    public event Action OnResolutionChange;

    private GameEvent<LoginResult> onLoginResponseEvent = new GameEvent<LoginResult>();
    private GameEvent<UnityEngine.Object> onFirstLoginResponseEvent = new GameEvent<UnityEngine.Object>();
    private GameEvent<GameMechanic> mechanicUnlockedEvent = new GameEvent<GameMechanic>();
    private GameEvent<string> adminMessageEvent = new GameEvent<string>();

    /// <summary>
    /// Fired for every game zone login, successful or not.
    /// </summary>
    public ISubscribableGameEvent<LoginResult> OnLoginResponseEvent { get { return onLoginResponseEvent; } }

    /// <summary>
    /// Fired after the first successful login of an account, in place of StartGame: the intro is
    /// shown first and whoever shows it calls StartGame.
    /// </summary>
    public ISubscribableGameEvent<UnityEngine.Object> OnFirstLoginResponseEvent { get { return onFirstLoginResponseEvent; } }

    public ISubscribableGameEvent<GameMechanic> MechanicUnlockedEvent { get { return mechanicUnlockedEvent; } }

    /// <summary>
    /// The text of each admin message, such as "ACCOUNT_RESET".
    /// </summary>
    public ISubscribableGameEvent<string> AdminMessageEvent { get { return adminMessageEvent; } }
    #endregion

    #region State
    private GameStatus status = GameStatus.StartingUp;
    /// <summary>
    /// Every change is reported through OnGameStatusUpdate; setting the same status again is not.
    /// </summary>
    public GameStatus Status
    {
        get { return status; }
        private set
        {
            if (status == value)
            {
                return;
            }

            Debug.Log("[GameCore] Status " + status + " -> " + value);
            status = value;
            if (OnGameStatusUpdate != null)
            {
                OnGameStatusUpdate(value);
            }
        }
    }

    public string LastMessage { get; private set; }

    public SmartFox SmartFox { get; private set; }

    public User LocalUser { get { return SmartFox != null ? SmartFox.MySelf : null; } }

    // The credentials of the last game zone login sent; Reconnect logs in with them again
    public string Username { get; private set; }
    public string Password { get; private set; }

    public static string SavedUsername
    {
        get { return PlayerPrefs.GetString(SavedUsernamePrefKey, string.Empty); }
        set { PlayerPrefs.SetString(SavedUsernamePrefKey, value); }
    }

    public static string SavedPassword
    {
        get { return PlayerPrefs.GetString(SavedPasswordPrefKey, string.Empty); }
        set { PlayerPrefs.SetString(SavedPasswordPrefKey, value); }
    }

    public GameVersion gameVersion { get; private set; }

    public List<GameServer> GameServers { get; private set; }
    public bool GameServersFetched { get; private set; }
    public GameServer CurrentGameServer { get; private set; }

    /// <summary>
    /// The room the player is in, which gets the server's room events. Null between rooms.
    /// </summary>
    public IRoom CurrentRoomObject { get; private set; }

    /// <summary>
    /// The key of the current room, or else the name of the last server room joined.
    /// </summary>
    public string CurrentRoom
    {
        get
        {
            if (CurrentRoomObject != null)
            {
                return CurrentRoomObject.RoomKey;
            }
            return SmartFox != null && SmartFox.LastJoinedRoom != null ? SmartFox.LastJoinedRoom.Name : null;
        }
    }

    /// <summary>
    /// The room a new session starts in.
    /// </summary>
    public string DefaultRoom { get { return QuestSystem.QuestManager.Instance.CurrentRegionKey ?? DefaultRoomKey; } }

    /// <summary>
    /// The time in UTC, as the server's times (round ends, timers) are given.
    /// </summary>
    public DateTime CurrentTime { get { return DateTime.UtcNow; } }

    public bool ChatEnabled { get; set; }
    public bool requiresAetherSpawn { get; set; }
    public bool isQuickstarting { get; set; }

    /// <summary>
    /// Whether the content check downloads every bundle at the login screen. The editor loads its
    /// bundles as it needs them.
    /// </summary>
    public bool InContentPreloadEnvironment { get { return !Application.isEditor; } }

    /// <summary>
    /// True while logged in, with no room join or room request waiting for the server.
    /// </summary>
    public bool IsReadyToTransition
    {
        get { return Status == GameStatus.LoggedIn && SmartFox != null && !SmartFox.IsJoining && pendingRoomRequests == 0; }
    }

    private HashSet<GameMechanic> mechanics = new HashSet<GameMechanic>();

    // The login waiting for the logout from the zone the client is in
    private LoginRequest pendingLogin;
    private string loginZone;
    private bool managersInitialised;
    private int pendingRoomRequests;
    private TransitionRoomMode reconnectMode;
    private bool isReconnecting;
    private IEnumerator connectCoroutine;
    private int screenWidth;
    private int screenHeight;

    // While the room is locked (during a transition) its events wait here for the next room
    private bool isRoomLocked;
    private List<BaseEvent> lockedRoomEvents = new List<BaseEvent>();
    #endregion

    #region Monobehaviours
    void Awake()
    {
        screenWidth = Screen.width;
        screenHeight = Screen.height;
    }

    /// <summary>
    /// The server's events are handled here, on the main thread. A change of screen size is
    /// reported through OnResolutionChange.
    /// </summary>
    void Update()
    {
        if (SmartFox != null)
        {
            SmartFox.ProcessEvents();
        }

        if (Screen.width != screenWidth || Screen.height != screenHeight)
        {
            screenWidth = Screen.width;
            screenHeight = Screen.height;
            if (OnResolutionChange != null)
            {
                OnResolutionChange();
            }
        }
    }

    void OnApplicationQuit()
    {
        if (SmartFox != null && SmartFox.IsConnected)
        {
            SmartFox.Disconnect();
        }
    }
    #endregion

    #region Connecting
    /// <summary>
    /// Connects from scratch: version file, server list, server, Login zone. A connection in place
    /// is dropped first.
    /// </summary>
    public void InitialiseAndConnect()
    {
        if (connectCoroutine != null)
        {
            StopCoroutine(connectCoroutine);
        }
        connectCoroutine = InitialiseAndConnectCoroutine();
        StartCoroutine(connectCoroutine);
    }

    private IEnumerator InitialiseAndConnectCoroutine()
    {
        SetMessage(null);
        Status = GameStatus.Connecting;

        if (gameVersion == null)
        {
            gameVersion = GameVersion.LoadFromResources();
            if (gameVersion == null)
            {
                FailToConnect(stringConnectFailed);
                yield break;
            }
            Singleton<Tracking.TrackingManager>.Instance.OnOpen(gameVersion.ApplicationVersion);
        }

        // An empty list (the fetch failed) is fetched again, so a retry finds servers that are back.
        if (!GameServersFetched || GameServers.Count == 0)
        {
            yield return StartCoroutine(FetchServersCoroutine());
        }

        GameServer server = ChooseGameServer();
        if (server == null)
        {
            FailToConnect(stringNoServers);
            yield break;
        }

        Connect(server);
    }

    /// <summary>
    /// The server saved from the player's last choice, else the first one listed.
    /// </summary>
    private GameServer ChooseGameServer()
    {
        if (GameServers == null || GameServers.Count == 0)
        {
            return null;
        }

        string saved = PlayerPrefs.GetString(ServerPrefKey, string.Empty);
        return GameServers.FirstOrDefault(s => s.name == saved) ?? GameServers[0];
    }

    private IEnumerator FetchServersCoroutine()
    {
        GameServersFetched = false;
        yield return StartCoroutine(GameServer.FetchInstancesCoroutine(gameVersion, (List<GameServer> servers, string error) =>
        {
            if (error != null)
            {
                Debug.LogError("[GameCore] Could not fetch the game servers: " + error);
                servers = new List<GameServer>();
            }
            GameServers = servers;
        }));
        GameServersFetched = true;
    }

    /// <summary>
    /// Fetches the server list again, for the server chooser. CurrentGameServer stays as it is.
    /// </summary>
    public void RefetchServerInstances()
    {
        if (gameVersion == null)
        {
            gameVersion = GameVersion.LoadFromResources();
        }
        StartCoroutine(FetchServersCoroutine());
    }

    /// <summary>
    /// Remembers the choice and connects to that server, back at the Login zone; from inside the
    /// game the player logs in there again and returns to the room. Unknown names are ignored.
    /// </summary>
    public void ChangeGameServer(string serverName)
    {
        GameServer server = GameServers == null ? null : GameServers.FirstOrDefault(s => s.name == serverName);
        if (server == null)
        {
            Debug.LogError("[GameCore] No game server named " + serverName);
            return;
        }

        PlayerPrefs.SetString(ServerPrefKey, server.name);
        if (SmartFox != null && SmartFox.CurrentZone == GameZone)
        {
            reconnectMode = TransitionRoomMode.GoToReturnRoom;
            isReconnecting = true;
        }
        Connect(server);
    }

    private void Connect(GameServer server)
    {
        CurrentGameServer = server;
        Disconnect();

        if (SmartFox == null)
        {
            SmartFox = new SmartFox();
            AddEventListeners(SmartFox);
        }

        Debug.Log("[GameCore] Connecting to " + server);
        Status = GameStatus.Connecting;
        SmartFox.Connect(server.host, server.port);
    }

    /// <summary>
    /// Drops the connection without reporting it as lost.
    /// </summary>
    private void Disconnect()
    {
        pendingLogin = null;
        if (SmartFox != null && SmartFox.IsConnected)
        {
            SmartFox.Disconnect();
        }
    }

    private void FailToConnect(string message)
    {
        SetMessage(message, true);
        Status = GameStatus.FailedToConnect;
    }

    /// <summary>
    /// From the login screen: back into the Login zone, connecting again if the connection is gone.
    /// </summary>
    public void ReconnectFromLoginScene()
    {
        if (Status == GameStatus.Connecting || Status == GameStatus.LoggingIn)
        {
            return;
        }

        if (SmartFox != null && SmartFox.IsConnected)
        {
            Login(LoginZone);
        }
        else
        {
            InitialiseAndConnect();
        }
    }

    /// <summary>
    /// From inside the game: a fresh connection and game zone login with the last credentials,
    /// then on to the room the mode names.
    /// </summary>
    public void Reconnect(TransitionRoomMode mode)
    {
        reconnectMode = mode;
        isReconnecting = true;
        Disconnect();
        InitialiseAndConnect();
    }

    /// <summary>
    /// Calls back with true when the server list can be reached, which tells a server that is down
    /// from a device without network.
    /// </summary>
    public void CheckNetworkAvailability(Action<bool> onResult)
    {
        StartCoroutine(CheckNetworkAvailabilityCoroutine(onResult));
    }

    private IEnumerator CheckNetworkAvailabilityCoroutine(Action<bool> onResult)
    {
        if (gameVersion == null || string.IsNullOrEmpty(gameVersion.serverListUrl))
        {
            onResult(false);
            yield break;
        }

        WWW www = new WWW(gameVersion.serverListUrl);
        yield return www;
        onResult(string.IsNullOrEmpty(www.error));
    }

    /// <summary>
    /// Logs out and closes the application. With immediately set, it closes without logging out.
    /// </summary>
    public void Quit(bool immediately = false)
    {
        Log.TrackInfo("GameCore", "Quitting");
        Singleton<Tracking.TrackingManager>.Instance.OnQuit(CurrentTime);
        if (!immediately && SmartFox != null && SmartFox.IsConnected && SmartFox.MySelf != null)
        {
            SmartFox.Send(new LogoutRequest());
        }
        Disconnect();
        Application.Quit();
    }
    #endregion

    #region Logging in
    /// <summary>
    /// Logs into a zone as a guest; used for the Login zone.
    /// </summary>
    public bool Login(string zone)
    {
        return Login(zone, string.Empty, string.Empty);
    }

    /// <summary>
    /// Sends the login, first logging out of the zone the client is in. Returns false, sending
    /// nothing, when not connected or while another login is in progress. The answer comes as the
    /// status (LoggedIn, ActivationRequired, or Connected after a refused login) and, for the game
    /// zone, through OnLoginResponseEvent.
    /// </summary>
    public bool Login(string zone, string username, string password)
    {
        if (SmartFox == null || !SmartFox.IsConnected || Status == GameStatus.LoggingIn)
        {
            return false;
        }

        loginZone = zone;
        if (zone == GameZone)
        {
            Username = username;
            Password = password;
        }

        var request = new LoginRequest(username, password, zone);
        Status = GameStatus.LoggingIn;
        if (SmartFox.MySelf != null)
        {
            pendingLogin = request;
            SmartFox.Send(new LogoutRequest());
        }
        else
        {
            SmartFox.Send(request);
        }
        return true;
    }

    private void OnLogin(BaseEvent evt)
    {
        var data = evt.Params["data"] as ISFSObject;
        if (SmartFox.CurrentZone == GameZone)
        {
            OnGameZoneLogin(data);
        }
        else
        {
            StartCoroutine(CheckVersionCoroutine());
        }
    }

    /// <summary>
    /// The Login zone counts as logged in once the server's version is known to be no newer than
    /// ours. A server that does not answer in time is taken as up to date.
    /// </summary>
    private IEnumerator CheckVersionCoroutine()
    {
        bool waiting = true;
        var request = new TAGetGameVersionER(SmartFox, (GameVersion serverVersion) =>
        {
            waiting = false;
            gameVersion.ServerVersion = serverVersion.ServerVersion;
            gameVersion.aetherlightApiUrl = serverVersion.aetherlightApiUrl;
        });

        if (request.Send())
        {
            float timeout = Time.realtimeSinceStartup + VersionCheckTimeout;
            while (waiting && Time.realtimeSinceStartup < timeout)
            {
                yield return null;
            }
            if (waiting)
            {
                Debug.LogError("[GameCore] The server did not report its version");
            }
        }

        if (gameVersion.NeedsUpdate)
        {
            Debug.Log("[GameCore] Update needed: " + gameVersion);
            Status = GameStatus.NeedsUpdate;
            yield break;
        }

        // The login screen's content check waits for the bundle config.
        Bundles.BundleManager.Instance.Init();
        // The avatar page of the sign-up builds its choices from the item definitions.
        Item.ItemManager.Instance.InitializeItemDefinitions();
        Status = GameStatus.LoggedIn;

        if (isReconnecting && !string.IsNullOrEmpty(Username))
        {
            Login(GameZone, Username, Password);
        }
    }

    /// <summary>
    /// A trial that has ended stops here: the login screen offers a code, then calls StartGame. A
    /// first login shows the intro first (OnFirstLoginResponseEvent). Otherwise the game starts.
    /// </summary>
    private void OnGameZoneLogin(ISFSObject data)
    {
        var result = new LoginResult();
        result.Success = true;
        result.UserStatus = data != null && data.ContainsKey("USER_STATUS") ? data.GetUtfString("USER_STATUS") : null;

        mechanics.Clear();
        managersInitialised = false;
        ChatEnabled = IsVerified();
        ReadAvatar(data);

        SetMessage(stringLogInSuccessful);
        Status = GameStatus.LoggedIn;
        Singleton<Tracking.TrackingManager>.Instance.OnLogin(LocalUser.Name, CurrentTime);

        bool reconnecting = isReconnecting;
        isReconnecting = false;

        if (result.UserStatus != UserStatusTrialEnded)
        {
            InitialiseManagers();
        }

        onLoginResponseEvent.Fire(result);

        if (result.UserStatus == UserStatusTrialEnded)
        {
            return;
        }

        if (reconnecting)
        {
            BeginRoomTransition(reconnectMode);
        }
        else if (data != null && data.ContainsKey("FIRST_LOGIN") && data.GetBool("FIRST_LOGIN"))
        {
            onFirstLoginResponseEvent.Fire(this);
        }
        else
        {
            StartGame();
        }
    }

    /// <summary>
    /// A refused game zone login leaves the client connected but in no zone; the next login goes
    /// back through the Login zone. An account not activated yet gets ActivationRequired. A
    /// refused Login zone login is a failed connection.
    /// </summary>
    private void OnLoginError(BaseEvent evt)
    {
        string message = (string)evt.Params["errorMessage"];
        short errorCode = (short)evt.Params["errorCode"];
        Debug.LogError("[GameCore] Login to zone " + loginZone + " refused (" + errorCode + "): " + message);

        if (loginZone != GameZone)
        {
            FailToConnect(stringConnectFailed);
            return;
        }

        isReconnecting = false;
        var result = new LoginResult();
        result.Success = false;
        result.errorCode = errorCode;

        if (errorCode == ErrorNotActivated)
        {
            SetMessage(stringActivationRequired, true);
            Status = GameStatus.ActivationRequired;
        }
        else
        {
            SetMessage(string.IsNullOrEmpty(message) ? stringLogInFailed : stringLogInFailed + "\n" + message, true);
            Status = GameStatus.Connected;
        }
        onLoginResponseEvent.Fire(result);
    }

    private void OnLogout(BaseEvent evt)
    {
        NullifyCurrentRoomObject();
        if (pendingLogin != null)
        {
            var request = pendingLogin;
            pendingLogin = null;
            SmartFox.Send(request);
        }
        else
        {
            Status = GameStatus.Connected;
        }
    }

    /// <summary>
    /// Initialises the managers that load the player's state after a game zone login.
    /// </summary>
    public void InitialiseManagers()
    {
        managersInitialised = true;
        QuestSystem.QuestManager.Instance.Init();
        Item.ItemManager.Instance.InitializeItemDefinitions();
        Item.ItemManager.Instance.InitializeUserItems();
        Singleton<PermissionManager>.Instance.Reinit();
        Singleton<Tips>.Instance.Initialise();
        Singleton<DevelopersConsole>.Instance.Init();
    }

    /// <summary>
    /// Enters the first room of the session: the default room at its default spawn point.
    /// </summary>
    public void StartGame()
    {
        if (!managersInitialised)
        {
            InitialiseManagers();
        }

        ExplorableRoomTransitionData data = GetExplorableRoomTransitionData(DefaultRoom, DefaultSpawnPointKey);
        GoToExplorableRoom(data);
    }

    /// <summary>
    /// The room to go to after a reconnect, or after a battle (GoToStartRoom). The transition that
    /// failed is still running then, so it is redirected there; with no room to return to yet (the
    /// first room failed) that is the start room.
    /// </summary>
    public void BeginRoomTransition(TransitionRoomMode mode)
    {
        switch (mode)
        {
            case TransitionRoomMode.GoToStartRoom:
                GoToExplorableRoom(GetExplorableRoomTransitionData(DefaultRoom, DefaultSpawnPointKey));
                break;
            case TransitionRoomMode.GoToReturnRoom:
                GoToExplorableRoom(Transition.TransitionManager.ExplorableReturnData ?? GetExplorableRoomTransitionData(DefaultRoom, DefaultSpawnPointKey));
                break;
            case TransitionRoomMode.StayInCurrentRoom:
                break;
        }
    }

    private void GoToExplorableRoom(ExplorableRoomTransitionData data)
    {
        Transition.TransitionManager.GoToExplorableRoom(data);
    }

    public ExplorableRoomTransitionData GetExplorableRoomTransitionData(string roomKey, string spawnPointKey)
    {
        return new ExplorableRoomTransitionData(roomKey, spawnPointKey, false, roomKey, roomKey);
    }
    #endregion

    /// <summary>
    /// Takes the player's avatar from the game zone login's data (GameCore.Avatar.cs).
    /// </summary>
    partial void ReadAvatar(ISFSObject data);

    #region Messages
    private void SetMessage(string message, bool error = false)
    {
        LastMessage = message;
        if (OnMessageUpdate != null)
        {
            OnMessageUpdate(message, error);
        }
    }
    #endregion

    #region Server events
    private void AddEventListeners(SmartFox sf)
    {
        sf.AddEventListener(SFSEvent.CONNECTION, OnConnection);
        sf.AddEventListener(SFSEvent.CONNECTION_LOST, OnConnectionLost);
        sf.AddEventListener(SFSEvent.LOGIN, OnLogin);
        sf.AddEventListener(SFSEvent.LOGIN_ERROR, OnLoginError);
        sf.AddEventListener(SFSEvent.LOGOUT, OnLogout);
        sf.AddEventListener(SFSEvent.ADMIN_MESSAGE, OnAdminMessage);
        sf.AddEventListener(SFSEvent.USER_VARIABLES_UPDATE, OnUserVariablesUpdate);
        sf.AddEventListener(SFSEvent.ROOM_VARIABLES_UPDATE, OnRoomEvent);
        sf.AddEventListener(SFSEvent.USER_ENTER_ROOM, OnRoomEvent);
        sf.AddEventListener(SFSEvent.USER_EXIT_ROOM, OnRoomEvent);
        sf.AddEventListener(SFSEvent.PUBLIC_MESSAGE, OnRoomEvent);
        sf.AddEventListener(SFSEvent.OBJECT_MESSAGE, OnRoomEvent);
    }

    private void OnConnection(BaseEvent evt)
    {
        if ((bool)evt.Params["success"])
        {
            Status = GameStatus.Connected;
            Login(LoginZone);
        }
        else
        {
            Debug.LogError("[GameCore] Could not connect to " + CurrentGameServer);
            FailToConnect(stringConnectFailed);
        }
    }

    /// <summary>
    /// A disconnection the client asked for (reason "manual") is not reported.
    /// </summary>
    private void OnConnectionLost(BaseEvent evt)
    {
        pendingLogin = null;
        pendingRoomRequests = 0;
        if ((string)evt.Params["reason"] == "manual")
        {
            return;
        }

        Debug.LogError("[GameCore] Connection lost: " + evt.Params["reason"]);
        if (CurrentRoomObject != null)
        {
            CurrentRoomObject.OnConnectionLost(evt);
        }
        SetMessage(stringDisconnected, true);
        Status = GameStatus.Disconnected;
    }

    private void OnAdminMessage(BaseEvent evt)
    {
        adminMessageEvent.Fire((string)evt.Params["message"]);
    }

    private void OnUserVariablesUpdate(BaseEvent evt)
    {
        var user = (User)evt.Params["user"];
        if (user.IsItMe && OnLocalUserVariableUpdate != null)
        {
            OnLocalUserVariableUpdate(user, (ArrayList)evt.Params["changedVars"]);
        }
        OnRoomEvent(evt);
    }

    /// <summary>
    /// Room events go to the current room; while the room is locked they wait for the next one.
    /// </summary>
    private void OnRoomEvent(BaseEvent evt)
    {
        if (isRoomLocked || CurrentRoomObject == null)
        {
            if (isRoomLocked)
            {
                lockedRoomEvents.Add(evt);
            }
            return;
        }

        DeliverRoomEvent(CurrentRoomObject, evt);
    }

    private void DeliverRoomEvent(IRoom room, BaseEvent evt)
    {
        string type = evt.Type;
        if (type == SFSEvent.USER_VARIABLES_UPDATE)
        {
            room.OnUserVariableUpdate(evt);
        }
        else if (type == SFSEvent.ROOM_VARIABLES_UPDATE)
        {
            room.OnRoomVariableUpdate(evt);
        }
        else if (type == SFSEvent.USER_ENTER_ROOM)
        {
            room.OnUserEnterRoom(evt);
        }
        else if (type == SFSEvent.USER_EXIT_ROOM)
        {
            room.OnUserExitRoom(evt);
        }
        else if (type == SFSEvent.PUBLIC_MESSAGE)
        {
            room.OnUserChat(evt);
        }
        else if (type == SFSEvent.OBJECT_MESSAGE)
        {
            room.OnObjectMessage(evt);
        }
    }
    #endregion

    #region Rooms
    /// <summary>
    /// Holds the room events back while a transition replaces the room.
    /// </summary>
    public void LockRoom()
    {
        isRoomLocked = true;
    }

    /// <summary>
    /// Hands the events held back to the room now current, in their order.
    /// </summary>
    public void UnlockRoom()
    {
        isRoomLocked = false;
        var events = lockedRoomEvents;
        lockedRoomEvents = new List<BaseEvent>();
        if (CurrentRoomObject == null)
        {
            return;
        }
        foreach (BaseEvent evt in events)
        {
            DeliverRoomEvent(CurrentRoomObject, evt);
        }
    }

    public void SetCurrentRoomObject(IRoom room)
    {
        CurrentRoomObject = room;
    }

    public void NullifyCurrentRoomObject()
    {
        CurrentRoomObject = null;
    }

    /// <summary>
    /// Joins the server room, leaving the one the client is in. With createIfMissing a room that
    /// cannot be joined is created (and joined) instead.
    /// </summary>
    public void ChangeRoomRequest(string roomName, Action onSuccess, Action onFailure, bool createIfMissing)
    {
        if (SmartFox == null || !SmartFox.IsConnected)
        {
            onFailure();
            return;
        }

        ListenForRoomJoin(SFSEvent.ROOM_JOIN_ERROR, onSuccess, (BaseEvent evt) =>
        {
            Debug.LogError("[GameCore] Could not join room " + roomName + ": " + evt.Params["errorMessage"]);
            if (createIfMissing)
            {
                CreateRoomRequest(new RoomSettings(roomName), onSuccess, onFailure);
            }
            else
            {
                onFailure();
            }
        });

        Room current = SmartFox.LastJoinedRoom;
        SmartFox.Send(new JoinRoomRequest(roomName, null, current != null ? (int?)current.Id : null, false));
    }

    /// <summary>
    /// Creates the room and joins it, leaving the one the client is in.
    /// </summary>
    public void CreateRoomRequest(RoomSettings settings, Action onSuccess, Action onFailure)
    {
        if (SmartFox == null || !SmartFox.IsConnected)
        {
            onFailure();
            return;
        }

        ListenForRoomJoin(SFSEvent.ROOM_CREATION_ERROR, onSuccess, (BaseEvent evt) =>
        {
            Debug.LogError("[GameCore] Could not create room " + settings.Name + ": " + evt.Params["errorMessage"]);
            onFailure();
        });

        SmartFox.Send(new Sfs2X.Requests.CreateRoomRequest(settings, true, SmartFox.LastJoinedRoom));
    }

    /// <summary>
    /// Counts a room request until the join it brings, or its error event, arrives once.
    /// </summary>
    private void ListenForRoomJoin(string errorEvent, Action onSuccess, Action<BaseEvent> onError)
    {
        pendingRoomRequests++;
        EventListenerDelegate onJoin = null;
        EventListenerDelegate onFail = null;
        Action stopListening = () =>
        {
            SmartFox.RemoveEventListener(SFSEvent.ROOM_JOIN, onJoin);
            SmartFox.RemoveEventListener(errorEvent, onFail);
            pendingRoomRequests--;
        };
        onJoin = (BaseEvent evt) => { stopListening(); onSuccess(); };
        onFail = (BaseEvent evt) => { stopListening(); onError(evt); };
        SmartFox.AddEventListener(SFSEvent.ROOM_JOIN, onJoin);
        SmartFox.AddEventListener(errorEvent, onFail);
    }

    /// <summary>
    /// Logs the server's rooms with their users.
    /// </summary>
    public void DebugGetRoomList()
    {
        if (SmartFox == null)
        {
            return;
        }

        var rooms = new Dictionary<string, string>();
        foreach (Room room in SmartFox.RoomList)
        {
            rooms[room.Name] = string.Join(", ", room.UserList.Select(u => u.Name).ToArray());
            Debug.Log("[GameCore] Room " + room.Name + ": " + rooms[room.Name]);
        }
        Singleton<DevelopersConsole>.Instance.SetRoomDictionary(rooms);
    }
    #endregion

    #region Variables and chat
    /// <summary>
    /// Sets one of the local user's variables; the value is sent as the given type.
    /// </summary>
    public void SendUserVariableUpdate(string name, object value, VariableType type)
    {
        object typedValue;
        switch (type)
        {
            case VariableType.BOOL:
                typedValue = Convert.ToBoolean(value);
                break;
            case VariableType.INT:
                typedValue = Convert.ToInt32(value);
                break;
            default:
                typedValue = Convert.ToString(value);
                break;
        }

        SendUserVariablesUpdate(new SetUserVariablesRequest(new List<UserVariable> { new SFSUserVariable(name, typedValue) }));
    }

    /// <summary>
    /// Dropped while not logged in, since there is no user to set them on.
    /// </summary>
    public void SendUserVariablesUpdate(SetUserVariablesRequest request)
    {
        if (SmartFox == null || !SmartFox.IsConnected || SmartFox.MySelf == null)
        {
            Debug.LogWarning("[GameCore] User variables not sent: not logged in");
            return;
        }
        SmartFox.Send(request);
    }

    public void SendRoomVariablesUpdate(SetRoomVariablesRequest request)
    {
        if (SmartFox == null || !SmartFox.IsConnected || SmartFox.LastJoinedRoom == null)
        {
            Debug.LogWarning("[GameCore] Room variables not sent: in no room");
            return;
        }
        SmartFox.Send(request);
    }

    public void SendIsBattling(bool isBattling)
    {
        SendUserVariableUpdate("battling", isBattling, VariableType.BOOL);
    }

    /// <summary>
    /// A public message to the room the client is in.
    /// </summary>
    public void SendChat(string message)
    {
        if (SmartFox == null || !SmartFox.IsConnected || SmartFox.LastJoinedRoom == null)
        {
            return;
        }
        SmartFox.Send(new PublicMessageRequest(message));
    }

    /// <summary>
    /// Whether the account is verified (the user variable "verified").
    /// </summary>
    public bool IsVerified()
    {
        User user = LocalUser;
        return user != null && user.ContainsVariable("verified") && user.GetVariable("verified").GetBoolValue();
    }

    /// <summary>
    /// Resets the player's account on the server to the start of an episode (a QA command).
    /// </summary>
    public void DEBUG_ResetUser(EpisodeCode episode, Action<bool> onResponse)
    {
        var request = new TADebugResetUserER(SmartFox, onResponse);
        request.Initialise(episode);
        if (!request.Send())
        {
            onResponse(false);
        }
    }
    #endregion

    #region Mechanics
    public bool IsMechanicEnabled(GameMechanic mechanic)
    {
        return mechanic == GameMechanic.None || mechanics.Contains(mechanic);
    }

    /// <summary>
    /// MechanicUnlockedEvent fires only for a mechanic not enabled before.
    /// </summary>
    public void AddMechanic(GameMechanic mechanic)
    {
        if (mechanic == GameMechanic.None || !mechanics.Add(mechanic))
        {
            return;
        }
        mechanicUnlockedEvent.Fire(mechanic);
    }
    #endregion
}
