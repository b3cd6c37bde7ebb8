using System.IO;
using System.Linq;
using GameServerStandIn;
using Sfs2X;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

/// <summary>
/// The login screen's other jobs, from the scene the start builds, against the server stand-in.
/// </summary>
public class LoginScreenTests
{
    /// <summary>
    /// A clean engine with the project's prefabs, whose version file points at the server list on
    /// apiPort, and a server stand-in with one game server per port ("Local 1", "Local 2"...).
    /// </summary>
    private static ServerHost StartGame(int apiPort, params int[] ports)
    {
        LoginTests.InitEngine(apiPort);
        return RedeemCodeTests.StartServer(apiPort, ports);
    }

    /// <summary>The login scene, waited on until the screen takes input.</summary>
    private static GameCore BuildScene()
    {
        Program.BuildLoginScene();
        GameCore core = Singleton<GameCore>.Instance;
        // Status reaches LoggedIn before any account is typed, so this wait alone does not mean
        // the screen is ready; the wait on LoginButton covers that.
        Assert.True(EngineHost.Until(() => core.Status == GameStatus.LoggedIn, 10));
        Assert.True(EngineHost.Until(() => Button("LoginButton").isEnabled, 10));
        return core;
    }

    private static UIButton Button(string name)
    {
        // Matches by name only, active or not, and First throws if no such button exists.
        return Object.FindObjectsOfType<UIButton>().First(b => b.name == name);
    }

    internal static string Text(string path)
    {
        // Only active labels count, and null comes back when none matches, which the tests use to
        // tell that a panel has closed.
        UILabel label = Object.FindObjectsOfType<UILabel>().FirstOrDefault(l => l.gameObject.activeInHierarchy && PathOf(l.transform) == path);
        return label != null ? label.text : null;
    }

    internal static string PathOf(Transform t)
    {
        // Walks up to the root and joins the names, so a label Message under Camera under UI Root
        // gives "UI Root/Camera/Message".
        return t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;
    }

    /// <summary>
    /// An unknown username gets the failure message; a known one gets the SUCCESS notification,
    /// whose button returns to the Login page and removes the notification.
    /// </summary>
    [Fact]
    public void AForgottenPasswordIsResetThroughTheApi()
    {
        ServerHost server = StartGame(18211, 19961);
        try
        {
            BuildScene();
            Program.Run("click UI Root/Camera/Pages/Login/ForgotPasswordButton");
            EngineHost.Seconds(0.5f);

            // The words after the path are typed into that field.
            Program.Run("type UI Root/Camera/Pages/ForgotPassword/Username nobody");
            Program.Run("click UI Root/Camera/Pages/ForgotPassword/RecoverButton");
            Assert.True(EngineHost.Until(() => Text("UI Root/Camera/Message") == "Password reset failed", 10));

            Program.Run("type UI Root/Camera/Pages/ForgotPassword/Username Tester");
            Program.Run("click UI Root/Camera/Pages/ForgotPassword/RecoverButton");
            Assert.True(EngineHost.Until(() => Text("UI Root/Camera/Notification(Clone)/Title") == "SUCCESS", 10));

            Program.Run("click UI Root/Camera/Notification(Clone)/Button");
            EngineHost.Seconds(0.5f);
            Assert.Equal("Login", Text("UI Root/Camera/Pages/Login/Title"));
            Assert.Null(Text("UI Root/Camera/Notification(Clone)/Title"));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// An account whose trial ended gets the code redeem panel; the code is refused and closing the
    /// panel goes back to the Login zone.
    /// </summary>
    [Fact]
    public void AnEndedTrialAsksForACodeWhichIsRefused()
    {
        ServerHost server = StartGame(18212, 19962);
        try
        {
            // Set before the scene is built, so the login that follows already sees the ended
            // trial.
            server.SetUserStatus("tester", "TRIAL_ENDED");
            GameCore core = BuildScene();
            Program.Run("type UI Root/Camera/Pages/Login/Username tester");
            Program.Run("type UI Root/Camera/Pages/Login/Password secret1");
            Program.Run("click UI Root/Camera/Pages/Login/LoginButton");
            const string panel = "UI Root/Camera/CodeRedeemPanel(Clone)";
            Assert.True(EngineHost.Until(() => Text(panel + "/Message") != null, 10));
            Assert.Equal("Aetherlight", core.SmartFox.CurrentZone);

            Program.Run("type " + panel + "/Code FREE-YEAR");
            Program.Run("click " + panel + "/RedeemButton");
            Assert.True(EngineHost.Until(() => Text(panel + "/Message") == "This code can't be redeemed", 10));

            Program.Run("click " + panel + "/CloseButton");
            Assert.True(EngineHost.Until(() => core.Status == GameStatus.LoggedIn && core.SmartFox.CurrentZone == "Login", 10));
            EngineHost.Frame();
            Assert.Null(Text(panel + "/Message"));
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void ANewerServerVersionShowsTheUpdateNotice()
    {
        ServerHost server = StartGame(18213, 19963);
        try
        {
            server.SetServerVersion("1.0.1");
            Program.BuildLoginScene();
            Assert.True(EngineHost.Until(() => Text("UI Root/Camera/Notification(Clone)/Title") == "NEW UPDATE!", 10));
            Assert.Equal(GameStatus.NeedsUpdate, Singleton<GameCore>.Instance.Status);
            Assert.False(Button("LoginButton").isEnabled);
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// A server that is down (the server list still answers) is under maintenance; no server list
    /// at all means no internet. Either way Retry connects once the server is back.
    /// </summary>
    [Theory]
    [InlineData(true, "Server is currently undergoing maintenance")]
    [InlineData(false, "Please check your internet connection")]
    public void RetryConnectsOnceTheServerIsBack(bool apiAnswers, string message)
    {
        ServerHost server = StartGame(18214, 19964);
        try
        {
            server.TakeDown();
            if (!apiAnswers)
            {
                server.Stop();
            }
            Program.BuildLoginScene();
            GameCore core = Singleton<GameCore>.Instance;
            Assert.True(EngineHost.Until(() => Text("UI Root/Camera/Toast/Message") == message, 10));
            Assert.Equal(GameStatus.FailedToConnect, core.Status);

            if (apiAnswers)
            {
                server.BringUp();
            }
            else
            {
                server = RedeemCodeTests.StartServer(18214, 19964);
            }
            Assert.Equal("Retry", Text("UI Root/Camera/Toast/Button/Label"));
            Program.Run("click UI Root/Camera/Toast/Button");
            Assert.True(EngineHost.Until(() => core.Status == GameStatus.LoggedIn, 10));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// The list shows each server with its load (players of 500); choosing one connects to it.
    /// </summary>
    [Fact]
    public void ChoosingAServerReconnectsToIt()
    {
        ServerHost server = StartGame(18215, 19965, 19966);
        try
        {
            // A separate client logs into the Login zone of the second server with an empty name,
            // so Local 2 has 1 player of 500, shown as 0.2%.
            var guest = new SmartFox();
            guest.Connect("127.0.0.1", 19966);
            guest.Send(new LoginRequest("", "", "Login"));
            guest.ProcessEvents();

            GameCore core = BuildScene();
            UIPopupList list = Object.FindObjectOfType<UIPopupList>();
            Assert.Equal(new[] { "Local 1............0%", "Local 2............0.2%" }, list.items);
            Assert.Equal("Local 1", core.CurrentGameServer.name);

            // Typing a server's name into the popup list chooses it.
            Program.Run("type UI Root/Camera/Pages/Login/ServerList Local 2");
            Assert.True(EngineHost.Until(() => core.Status == GameStatus.LoggedIn && core.CurrentGameServer.name == "Local 2", 10));
            // The guest and the game client are both on Local 2 now, giving 2 there and 0 on Local
            // 1.
            Assert.Equal(0, server.GetEndpoint("Local 1").OnlinePlayers);
            Assert.Equal(2, server.GetEndpoint("Local 2").OnlinePlayers);
        }
        finally
        {
            server.Stop();
        }
    }
}
