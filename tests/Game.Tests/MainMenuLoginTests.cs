using System.Linq;
using GameServerStandIn;
using UnityEngine;
using Xunit;

public class MainMenuLoginTests
{
    /// <summary>
    /// The login screen as the start builds it: type the account, click Login. The message tells
    /// the outcome; after a refusal the buttons are enabled again for another try.
    /// </summary>
    [Theory]
    [InlineData("secret1", true)]
    [InlineData("wrong", false)]
    public void LoggingInFromTheLoginScreen(string password, bool succeeds)
    {
        ServerHost server = LoginTests.StartGame(18197, 19997);
        try
        {
            Program.BuildLoginScene();
            GameCore core = Singleton<GameCore>.Instance;
            Assert.True(EngineHost.Until(() => core.Status == GameStatus.LoggedIn, 10));
            // The screen takes input once it has checked for new content.
            UIButton login = Object.FindObjectsOfType<UIButton>().First(b => b.name == "LoginButton");
            Assert.True(EngineHost.Until(() => login.isEnabled, 10));

            LoginResult? result = null;
            core.OnLoginResponseEvent.Subscribe(r => result = r);
            Program.Run("type UI Root/Camera/Pages/Login/Username tester");
            Program.Run("type UI Root/Camera/Pages/Login/Password " + password);
            Program.Run("click UI Root/Camera/Pages/Login/LoginButton");
            Assert.True(EngineHost.Until(() => result != null, 10));
            EngineHost.Frame();

            Assert.Equal(succeeds, result.Value.Success);
            string message = Object.FindObjectsOfType<UILabel>().First(l => l.name == "Message").text;
            Assert.StartsWith(succeeds ? "Log in successful!" : "Log in failed.", message);
            Assert.Equal(!succeeds, login.isEnabled);
        }
        finally
        {
            server.Stop();
        }
    }
}
