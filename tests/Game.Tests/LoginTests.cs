using System.IO;
using GameServerStandIn;
using UnityEngine;
using Xunit;

// The engine stand-in is one world per process: tests that run frames must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LoginTests
{
    /// <summary>
    /// A clean engine with the project's prefabs, whose Resources/GameVersion.txt points at the
    /// server list on apiPort. Returns the player's data folder.
    /// </summary>
    internal static string InitEngine(int apiPort)
    {
        string root = Directory.CreateTempSubdirectory().FullName;
        foreach (string file in Directory.GetFiles(Path.Combine(RedeemCodeTests.Root, "Resources"), "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(root, Path.GetRelativePath(RedeemCodeTests.Root, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        File.WriteAllText(Path.Combine(root, "Resources", "GameVersion.txt"),
            "{ \"applicationVersion\": \"1.0.0\", \"serverListUrl\": \"http://127.0.0.1:" + apiPort + "/servers\" }");
        string data = Directory.CreateTempSubdirectory().FullName;
        EngineHost.Init(root, data);
        return data;
    }

    internal static ServerHost StartGame(int apiPort, int port)
    {
        InitEngine(apiPort);
        return RedeemCodeTests.StartServer(apiPort, port);
    }

    /// <summary>
    /// A wrong password is refused with its error, and the client can log in again afterwards.
    /// </summary>
    [Fact]
    public void AWrongPasswordIsRefusedAndTheNextLoginWorks()
    {
        ServerHost server = StartGame(18195, 19995);
        try
        {
            GameCore core = Singleton<GameCore>.Instance;
            core.InitialiseAndConnect();
            Assert.True(EngineHost.Until(() => core.Status == GameStatus.LoggedIn, 10));

            LoginResult? result = null;
            core.OnLoginResponseEvent.Subscribe(r => result = r);
            Assert.True(core.Login("Aetherlight", "tester", "wrong"));
            Assert.True(EngineHost.Until(() => result != null, 10));

            Assert.False(result.Value.Success);
            Assert.Equal(ErrorCodes.WrongCredentials, result.Value.errorCode);
            Assert.Equal(GameStatus.Connected, core.Status);
            Assert.StartsWith("Log in failed.", core.LastMessage);
            Assert.Null(core.LocalUser);

            core.ReconnectFromLoginScene();
            Assert.True(EngineHost.Until(() => core.Status == GameStatus.LoggedIn, 10));
            result = null;
            Assert.True(core.Login("Aetherlight", "tester", "secret1"));
            Assert.True(EngineHost.Until(() => result != null, 10));
            Assert.True(result.Value.Success);
        }
        finally
        {
            server.Stop();
        }
    }
}
