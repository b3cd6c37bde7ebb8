using System.Linq;
using System.IO;
using System.Text.Json.Nodes;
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
            // Climbs one folder at a time from the build output; above the filesystem root
            // GetDirectoryName gives null and Path.Combine throws, so a missing Game.sln ends in
            // an exception, not an endless loop.
            while (!File.Exists(Path.Combine(dir, "Game.sln")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            return dir;
        }
    }

    /// <summary>The server stand-in from its own settings and data files, with one game server
    /// ("Local 1", "Local 2"...) on each of the test's own ports; the host names its API answers for
    /// are mapped to it.</summary>
    internal static ServerHost StartServer(int apiPort, params int[] ports)
    {
        // Each call gets a fresh temporary copy, so rewriting settings.json below never changes
        // the stubs folder.
        string dir = Directory.CreateTempSubdirectory().FullName;
        foreach (string file in Directory.GetFiles(Path.Combine(Root, "stubs/GameServer"), "*.*").Where(f => f.EndsWith(".xml") || f.EndsWith(".json")))
        {
            File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
        }
        JsonNode settings = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "settings.json")));
        settings["apiPort"] = apiPort;
        // Example: ports 19991 and 19992 give [{"name":"Local 1","port":19991},{"name":"Local
        // 2","port":19992}]; the cast lets the array take the objects as JsonNode values.
        settings["servers"] = new JsonArray(ports.Select((p, i) => (JsonNode)new JsonObject { ["name"] = "Local " + (i + 1), ["port"] = p }).ToArray());
        File.WriteAllText(Path.Combine(dir, "settings.json"), settings.ToJsonString());
        ServerHost server = ServerHost.Start(Path.Combine(dir, "settings.json"));
        // Host mapping needs the started server.
        Program.MapHosts(server);
        return server;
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
            // Handles the queued login reply before any redeem attempt.
            sf.ProcessEvents();

            var redeemer = new CodeRedeemer { redeemLabel = new GameObject("Code").AddComponent<UILabel>() };
            string message = "none";
            redeemer.redeemLabel.text = "";
            redeemer.Redeem(sf, m => message = m);
            // The empty-code answer is checked with no ProcessEvents call, so it arrives without a
            // server round trip.
            Assert.Equal("Please enter a code.", message);

            redeemer.redeemLabel.text = " FREE-YEAR ";
            redeemer.Redeem(sf, m => message = m);
            // The refusal for the padded code comes back from the server, so events must be
            // processed before the callback has run.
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
