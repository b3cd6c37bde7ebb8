using System.IO;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// Signing up and activating from the login screen, built and driven as the start does it.
/// </summary>
public class SignupTests
{
    /// <summary>
    /// The project's resources and bundles, with the server list on apiPort; a server stand-in that
    /// serves the project's item definitions; the login scene, ready for input.
    /// </summary>
    private static ServerHost StartLoginScreen(int apiPort, int port)
    {
        // InitEngine returns the data folder that the bundles are installed into.
        string data = LoginTests.InitEngine(apiPort);
        Program.InstallBundles(RedeemCodeTests.Root, data);
        ServerHost server = RedeemCodeTests.StartServer(apiPort, port);

        Program.BuildLoginScene();
        Assert.True(EngineHost.Until(() => Singleton<GameCore>.Instance.Status == GameStatus.LoggedIn, 10));
        UIButton login = Object.FindObjectsOfType<UIButton>().First(b => b.name == "LoginButton");
        Assert.True(EngineHost.Until(() => login.isEnabled, 10));
        return server;
    }

    /// <summary>
    /// First throws when no label is named Message, so this is only usable once a page with that
    /// label exists.
    /// </summary>
    private static string Message => Object.FindObjectsOfType<UILabel>().First(l => l.name == "Message").text;

    private static void Type(string path, string text, string expectedMessage = null)
    {
        // Everything after the path is typed as text, spaces included; "Anne Marie" reaches the
        // field whole, which is why the name check below refuses it.
        Program.Run("type UI Root/Camera/Pages/" + path + " " + text);
        if (expectedMessage != null)
        {
            // An empty expectedMessage waits for the label to clear after valid input; the failure
            // text shows the label's last value.
            Assert.True(EngineHost.Until(() => Message == expectedMessage, 5), Message);
        }
    }

    /// <summary>
    /// Clicks, then waits for the page change the click starts to end on the given page.
    /// </summary>
    private static void Click(string path, PageType page)
    {
        Program.Run("click UI Root/Camera/Pages/" + path);
        // Single throws unless exactly one PageHandler exists.
        PageHandler pages = Object.FindObjectsOfType<PageHandler>().Single();
        Assert.True(EngineHost.Until(() => pages.CurrentPage == (int)page, 5), Message);
        // A further second of engine time lets the page change settle before the next input lands
        // on the new page.
        EngineHost.Seconds(1f);
    }

    /// <summary>
    /// The sign-up pages as a new user of the given age goes through them, each refusal on the way
    /// included, up to the Join button.
    /// </summary>
    private static CustomizeAvatarScript SignUp(string username, string password, string age = "12")
    {
        Click("Login/SignupButton", PageType.Customize);
        CustomizeAvatarScript avatar = Object.FindObjectsOfType<CustomizeAvatarScript>().Single();
        Assert.True(EngineHost.Until(() => avatar.config != null, 10));

        Type("Customize/FirstName", "Anne Marie");
        // A plain click, not Click, because a refused name leaves the page unchanged and the
        // message is already set when Run returns.
        Program.Run("click UI Root/Camera/Pages/Customize/NextButton");
        Assert.Equal("First name can only contain letters\n(no spaces please)", Message);
        Type("Customize/FirstName", "Anne");
        Click("Customize/NextButton", PageType.AgeCheck);

        Type("AgeCheck/Age", age);
        Click("AgeCheck/ConfirmButton", PageType.Signup);
        // The parent's-email prompt is asserted for every age passed in, the oversized age
        // included.
        Assert.Equal("parent's email here...", Object.FindObjectsOfType<SignupButton>().Single().EmailLabel.label.text);

        // tester already exists in the stub accounts, so this name is refused.
        Type("Signup/Username", "tester", "That user name is taken");
        Type("Signup/Username", username, "");
        Type("Signup/Email", "parent@example", "The e-mail address is not valid");
        Type("Signup/Email", "parent@example.com", "");
        // Three characters, below the six-character minimum.
        Type("Signup/Password", "abc", "Password needs to be 6 or more characters");
        Type("Signup/Password", password, "");
        Type("Signup/ConfirmPassword", password, "");
        // Join is not awaited here; each caller waits for its own outcome.
        Program.Run("click UI Root/Camera/Pages/Signup/JoinButton");
        return avatar;
    }

    [Fact]
    public void ANewUserSignsUpAndLogsIntoTheGameZone()
    {
        ServerHost server = StartLoginScreen(18181, 19981);
        try
        {
            GameCore core = Singleton<GameCore>.Instance;
            LoginResult? result = null;
            // Subscribed before sign-up so the login reply that follows Join is not missed; null
            // means no reply yet.
            core.OnLoginResponseEvent.Subscribe(r => result = r);

            CustomizeAvatarScript avatar = SignUp("anne", "secret2");
            Assert.True(EngineHost.Until(() => result != null, 10));

            Assert.True(result.Value.Success);
            Assert.Equal("Aetherlight", core.SmartFox.CurrentZone);
            Assert.Equal("anne", core.LocalUser.Name);
            Account account = server.Accounts.Find("anne");
            // 12 is SignUp's default age.
            Assert.Equal(12, account.Age);
            Assert.Equal("parent@example.com", account.Email);
            Assert.Equal(avatar.config.ToString(), account.Avatar);
            Assert.Equal(avatar.config.ToString(), core.PlayerAvatarConfig.ToString());
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void AnAgeTooLargeForANumberLeavesTheFormUsable()
    {
        ServerHost server = StartLoginScreen(18183, 19983);
        try
        {
            // 99999999999 is above int.MaxValue (2147483647), so the age cannot be read as an int;
            // the form must stay clickable and no account may be created.
            SignUp("anne", "secret2", "99999999999");
            SignupButton form = Object.FindObjectsOfType<SignupButton>().Single();
            Assert.True(form.JoinButton.isEnabled);
            Assert.True(form.BackButton.isEnabled);
            Assert.Null(server.Accounts.Find("anne"));
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void AnAccountNeedingActivationIsActivatedByTheRightCodeOnly()
    {
        ServerHost server = StartLoginScreen(18182, 19982);
        try
        {
            // Set before SignUp so the account it creates starts out unactivated.
            server.RequireActivation = true;
            GameCore core = Singleton<GameCore>.Instance;
            PageHandler pages = Object.FindObjectsOfType<PageHandler>().Single();

            SignUp("anne", "secret2");
            Assert.True(EngineHost.Until(() => core.Status == GameStatus.ActivationRequired, 10));
            Assert.True(EngineHost.Until(() => pages.CurrentPage == (int)PageType.Activate, 5));
            EngineHost.Seconds(1f);

            Type("Activate/Code", "WRONG123");
            // A plain click, since a wrong code keeps the Activate page open.
            Program.Run("click UI Root/Camera/Pages/Activate/ActivateButton");
            Assert.True(EngineHost.Until(() => Message == "Activation failed", 10), Message);
            Assert.False(server.Accounts.Find("anne").Activated);

            Type("Activate/Code", server.GetActivationCode("anne"));
            Click("Activate/ActivateButton", PageType.Login);
            Assert.True(server.Accounts.Find("anne").Activated);

            LoginResult? result = null;
            // Subscribed only now, so result holds the reply to this login and not to the earlier
            // sign-up.
            core.OnLoginResponseEvent.Subscribe(r => result = r);
            Type("Login/Username", "anne");
            Type("Login/Password", "secret2");
            Program.Run("click UI Root/Camera/Pages/Login/LoginButton");
            Assert.True(EngineHost.Until(() => result != null, 10));
            Assert.True(result.Value.Success);
        }
        finally
        {
            server.Stop();
        }
    }
}
