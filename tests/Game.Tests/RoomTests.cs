using System.Collections.Generic;
using System.Linq;
using GameServerStandIn;
using Sfs2X;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using Transition;
using UnityEngine;
using Xunit;

/// <summary>
/// The rooms after a login, from the scene the start builds and its input lines, against the
/// server stand-in and the project's room bundles.
/// </summary>
public class RoomTests
{
    /// <summary>A clean engine with the project's bundles and the server stand-in with its data; no
    /// room visited before and no transition running, as in a new process.</summary>
    internal static ServerHost StartGame(int apiPort, params int[] ports)
    {
        typeof(TransitionManager).GetProperty("CurrentExplorableData").SetValue(null, null);
        typeof(TransitionManager).GetProperty("ExplorableReturnData").SetValue(null, null);
        // A test that quits in the middle of a transition leaves it marked as running.
        typeof(TransitionManager).GetProperty("IsTransitioning").SetValue(null, false);
        Program.InstallBundles(RedeemCodeTests.Root, LoginTests.InitEngine(apiPort));
        return RedeemCodeTests.StartServer(apiPort, ports);
    }

    /// <summary>The login scene, then tester logs in and the first room is entered.</summary>
    internal static GameCore LogIn()
    {
        Program.BuildLoginScene();
        GameCore core = Singleton<GameCore>.Instance;
        Assert.True(EngineHost.Until(() => core.Status == GameStatus.LoggedIn, 10));
        Assert.True(EngineHost.Until(() => Object.FindObjectsOfType<UIButton>().First(b => b.name == "LoginButton").isEnabled, 10));
        Program.Run("type UI Root/Camera/Pages/Login/Username tester");
        Program.Run("type UI Root/Camera/Pages/Login/Password secret1");
        Program.Run("click UI Root/Camera/Pages/Login/LoginButton");
        Assert.True(EngineHost.Until(() => InRoom("NML_Town"), 40));
        return core;
    }

    /// <summary>The path of the inventory bar's item of that key, as the start's lines name it.</summary>
    internal static string BarItem(string itemKey)
    {
        UIUserItem item = Object.FindObjectsOfType<UIUserItem>().First(i => i.gameObject.activeInHierarchy && i.UserItem != null
            && i.UserItem.ItemKey == itemKey && i.GetComponentInParent<UIInventoryBarController>() != null);
        return LoginScreenTests.PathOf(item.transform);
    }

    /// <summary>No user transaction is open or waiting: what the client changed has reached the server.</summary>
    internal static bool Settled()
    {
        return !Singleton<Requests.RequestManager>.Instance.UserTransactionStack.HasTransactionInProgress;
    }

    internal static bool InRoom(string roomKey)
    {
        ExplorableRoomLogic room = ExplorableRoomLogic.instance;
        return room != null && room.Initialised && room.RoomKey == roomKey && !TransitionManager.IsTransitioning;
    }

    private static string PropState(string propKey)
    {
        return Object.FindObjectsOfType<Prop>().Single(p => p.propKey == propKey).stateMachine.CurrentState.StateName;
    }

    private static Vector3 PlayerPosition()
    {
        return Object.FindObjectOfType<LocalPlayer>().position;
    }

    [Fact]
    public void ALoginEntersTheFirstRoom()
    {
        ServerHost server = StartGame(18221, 19971);
        try
        {
            GameCore core = LogIn();
            Assert.Equal("NML_Town", core.SmartFox.LastJoinedRoom.Name);
            Assert.Equal(0f, PlayerPosition().x, 1);
            Assert.Equal("Off", PropState("PRP_Lamp01"));
            Assert.NotNull(UIGamePanelManager.Instance.TheHUD);

            ServerUser user = server.GetEndpoint("Local 1").GetZone("Aetherlight").FindUser("tester");
            Assert.Equal("NML_Town", user.LastJoinedRoom.Name);
            Assert.True(user.Variables["spawnPointSet"].GetBoolValue());
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// The player walks up to the lamp and it turns on; the server keeps the state, so a new
    /// login finds it on.
    /// </summary>
    [Fact]
    public void AClickedPropKeepsItsStateAfterANewLogin()
    {
        ServerHost server = StartGame(18222, 19972);
        try
        {
            LogIn();
            Program.Run("click DynamicProps/PRP_Lamp01");
            Assert.True(EngineHost.Until(() => PropState("PRP_Lamp01") == "On", 10));
            Assert.True(Vector3.Distance(PlayerPosition(), new Vector3(5f, 0f, -2f)) < 0.5f);
            Assert.True(EngineHost.Until(Settled, 10));

            Singleton<GameCore>.Instance.Quit();
            Program.InstallBundles(RedeemCodeTests.Root, LoginTests.InitEngine(18222));
            LogIn();
            Assert.Equal("On", PropState("PRP_Lamp01"));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// Walking into a portal counts down, then takes the player to the other room, at the portal's
    /// arrival point; the other room's portal leads back.
    /// </summary>
    [Fact]
    public void APortalLeadsToTheOtherRoomAndBack()
    {
        ServerHost server = StartGame(18223, 19973);
        try
        {
            GameCore core = LogIn();
            Program.Run("click mainAsset(Clone)/Ground 8,0,0");
            Assert.True(EngineHost.Until(() => InRoom("NML_BusinessDistrict"), 30));
            Assert.Equal("NML_BusinessDistrict", core.SmartFox.LastJoinedRoom.Name);
            Assert.Equal(-5f, PlayerPosition().x, 1);
            Assert.Equal("Off", PropState("PRP_Lamp02"));

            Program.Run("click mainAsset(Clone)/Ground -8,0,0");
            Assert.True(EngineHost.Until(() => InRoom("NML_Town"), 30));
            Assert.Equal(5f, PlayerPosition().x, 1);
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// When the first room can't be entered, the notice's Retry connects again and goes on to the
    /// room once the server has it; from a room, a room that can't be entered leaves the player
    /// where they are (Back) or quits (Logout).
    /// </summary>
    [Fact]
    public void TheTransitionsErrorNoticeRetriesGoesBackOrQuits()
    {
        ServerHost server = StartGame(18225, 19975);
        try
        {
            GameEndpoint endpoint = server.GetEndpoint("Local 1");
            Zone zone = endpoint.GetZone("Aetherlight");
            zone.Rooms.RemoveAll(r => r.Name == "NML_Town");
            Program.BuildLoginScene();
            Assert.True(EngineHost.Until(() => Object.FindObjectsOfType<UIButton>().Any(b => b.name == "LoginButton" && b.isEnabled), 10));
            Program.Run("type UI Root/Camera/Pages/Login/Username tester");
            Program.Run("type UI Root/Camera/Pages/Login/Password secret1");
            Program.Run("click UI Root/Camera/Pages/Login/LoginButton");
            const string notice = "UI (loading)(Clone)/Confirmation(Clone)";
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text(notice + "/Confirm/Label") == "Retry", 30));

            endpoint.CreateRoom(zone, "NML_Town", false, 30, 20, null, null, false);
            Program.Run("click " + notice + "/Confirm");
            Assert.True(EngineHost.Until(() => InRoom("NML_Town"), 30));

            Program.Run("cmd ChangeRoom(\"NML_Nowhere\")");
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text(notice + "/Confirm/Label") == "Back", 30));
            Program.Run("click " + notice + "/Confirm");
            Assert.True(EngineHost.Until(() => InRoom("NML_Town") && LoginScreenTests.Text(notice + "/Title") == null, 10));

            Program.Run("cmd ChangeRoom(\"NML_Nowhere\")");
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text(notice + "/Decline/Label") == "Logout", 30));
            Program.Run("click " + notice + "/Decline");
            Assert.True(EngineHost.Until(() => EngineHost.QuitRequested, 10));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// A second client in the room: the game shows it as a remote player that arrives, walks and
    /// leaves, and the second client sees the game's player walk.
    /// </summary>
    [Fact]
    public void TwoClientsInARoomSeeEachOther()
    {
        ServerHost server = StartGame(18224, 19974);
        try
        {
            Account tester = server.Accounts.Find("tester");
            server.Accounts.Add(new Account { Username = "second", Password = "secret2", Avatar = tester.Avatar, Activated = true });
            LogIn();

            var other = new SmartFox();
            other.Connect("127.0.0.1", 19974);
            other.Send(new LoginRequest("second", "secret2", "Aetherlight"));
            other.Send(new JoinRoomRequest("NML_Town"));
            other.Send(new SetUserVariablesRequest(new List<UserVariable>
            {
                new SFSUserVariable("x", 2.0), new SFSUserVariable("y", 0.0), new SFSUserVariable("z", 2.0), new SFSUserVariable("rot", 0.0),
                new SFSUserVariable("spawnPointSet", true), new SFSUserVariable("battling", false)
            }));
            System.Func<RemotePlayer> remote = () => Object.FindObjectsOfType<RemotePlayer>().FirstOrDefault(p => p.user.Name == "second");
            Assert.True(EngineHost.Until(() => remote() != null, 10));
            Assert.Equal(2f, remote().position.x, 1);

            other.Send(new SetUserVariablesRequest(new List<UserVariable> { new SFSUserVariable("x", -3.0), new SFSUserVariable("y", 0.0), new SFSUserVariable("z", -3.0) }));
            Assert.True(EngineHost.Until(() => Vector3.Distance(remote().position, new Vector3(-3f, 0f, -3f)) < 0.5f, 10));

            Program.Run("click mainAsset(Clone)/Ground 3,0,-4");
            EngineHost.Seconds(2f);
            other.ProcessEvents();
            Sfs2X.Entities.User seen = ((Sfs2X.Entities.SFSRoom)other.LastJoinedRoom).GetUserByName("tester");
            Assert.Equal(3.0, seen.GetVariable("x").GetDoubleValue(), 0);
            Assert.Equal(-4.0, seen.GetVariable("z").GetDoubleValue(), 0);

            other.Send(new LeaveRoomRequest());
            Assert.True(EngineHost.Until(() => remote() == null, 10));
        }
        finally
        {
            server.Stop();
        }
    }
}
