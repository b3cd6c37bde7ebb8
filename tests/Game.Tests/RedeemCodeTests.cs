using System.Linq;
using System.IO;
using GameServerStandIn;
using Sfs2X;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

public class RedeemCodeTests
{
    internal static string Root
    {
        get
        {
            string dir = System.AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Game.sln")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }
    }

    /// <summary>The server stand-in from its own data files, with one game server ("Local 1",
    /// "Local 2"...) on each of the test's own ports.</summary>
    internal static ServerHost StartServer(int apiPort, params int[] ports)
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        File.Copy(Path.Combine(Root, "stubs/GameServer/accounts.json"), Path.Combine(dir, "accounts.json"));
        File.Copy(Path.Combine(Root, "stubs/GameServer/items.xml"), Path.Combine(dir, "items.xml"));
        string servers = string.Join(", ", ports.Select((p, i) => "{ \"name\": \"Local " + (i + 1) + "\", \"port\": " + p + " }"));
        File.WriteAllText(Path.Combine(dir, "settings.json"),
            "{ \"apiPort\": " + apiPort + ", \"itemsFile\": \"items.xml\", \"servers\": [ " + servers + " ] }");
        return ServerHost.Start(Path.Combine(dir, "settings.json"));
    }

    [Fact]
    public void EveryCodeIsRefused()
    {
        EngineHost.Init(Root, Directory.CreateTempSubdirectory().FullName);
        ServerHost server = StartServer(18191, 19991);
        try
        {
            var sf = new SmartFox();
            sf.Connect("127.0.0.1", 19991);
            sf.Send(new LoginRequest("tester", "secret1", "Aetherlight"));
            sf.ProcessEvents();

            var redeemer = new CodeRedeemer { redeemLabel = new GameObject("Code").AddComponent<UILabel>() };
            string message = "none";
            redeemer.redeemLabel.text = "";
            redeemer.Redeem(sf, m => message = m);
            Assert.Equal("Please enter a code.", message);

            redeemer.redeemLabel.text = " FREE-YEAR ";
            redeemer.Redeem(sf, m => message = m);
            sf.ProcessEvents();
            Assert.False(redeemer.Success);
            Assert.Equal("This code can't be redeemed", message);
        }
        finally
        {
            server.Stop();
        }
    }
}
