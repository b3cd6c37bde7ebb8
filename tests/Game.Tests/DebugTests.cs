using System.Linq;
using GameServerStandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// The developer's debug tools after a login: the debug display, the UI toggler's keys, the stress
/// bots and the console's QA commands against the server stand-in.
/// </summary>
public class DebugTests
{
    /// <summary>
    /// Root of the debug overlay's object tree; label names are appended to it.
    /// </summary>
    private const string Display = "UI (debug)(Clone)/";

    [Fact]
    public void TheDebugDisplayShowsItsValuesAcrossRooms()
    {
        ServerHost server = RoomTests.StartGame(18331, 19851);
        try
        {
            RoomTests.LogIn();
            DebugDisplayController.Toggle();
            EngineHost.Seconds(1f);
            // After a second of frames the overlay shows FPS with two decimals, the level with RP
            // against that level's 100, and the permission list.
            Assert.Equal("30.00 FPS", LoginScreenTests.Text(Display + "Fps"));
            Assert.Equal("Level 1\n0/100RP", LoginScreenTests.Text(Display + "Rp"));
            Assert.StartsWith("Request queue priority: ", LoginScreenTests.Text(Display + "Requests"));
            Assert.Equal("Permissions: CANCHT", LoginScreenTests.Text(Display + "Permissions"));
            // The Sfs label lists rooms with their role in brackets; after login both the last
            // joined and the default room are NML_Town.
            Assert.Contains("NML_Town [LastJoined]\nNML_Town [DefaultRoom]", LoginScreenTests.Text(Display + "Sfs"));

            Program.Run("cmd ChangeRoom(\"NML_BusinessDistrict\")");
            Assert.True(EngineHost.Until(() => RoomTests.InRoom("NML_BusinessDistrict"), 30));
            // One more frame lets the overlay refresh its text after the room change.
            EngineHost.Frame();
            Assert.EndsWith("NML_BusinessDistrict@defaultSpawn:(0.0, 0.0, 0.0) [CurrentRoom]", LoginScreenTests.Text(Display + "Sfs"));

            DebugDisplayController.Toggle();
            EngineHost.Frame();
            // The second Toggle removes the overlay, so its label path no longer resolves and Text
            // returns null.
            Assert.Null(LoginScreenTests.Text(Display + "Fps"));
        }
        finally
        {
            server.Stop();
        }
    }

    [Fact]
    public void TheTogglersKeyHidesAndShowsTheHud()
    {
        ServerHost server = RoomTests.StartGame(18332, 19852);
        try
        {
            RoomTests.LogIn();
            // The same key hides and then shows the HUD; a frame after each press lets the toggler
            // react.
            Program.Run("key H");
            EngineHost.Frame();
            Assert.False(UIGamePanelManager.Instance.TheHUD.IsShowing);
            Program.Run("key H");
            EngineHost.Frame();
            Assert.True(UIGamePanelManager.Instance.TheHUD.IsShowing);
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// The stress bots register their accounts, log in, join the room and walk: the game shows
    /// them as remote players.
    /// </summary>
    [Fact]
    public void StressBotsAreSeenAsRemotePlayersThatWalk()
    {
        ServerHost server = RoomTests.StartGame(18333, 19853);
        try
        {
            RoomTests.LogIn();
            // Adding the component starts the bots; roomPrefix is set right after AddComponent in
            // the same statement.
            new GameObject("StressBots").AddComponent<StressBotManager>().roomPrefix = "NML_Town";
            System.Func<RemotePlayer[]> bots = () => Object.FindObjectsOfType<RemotePlayer>().Where(p => p.user.Name.StartsWith("bot")).ToArray();
            // Two bots are expected, and bot1 must be among the accounts they registered on the
            // server.
            Assert.True(EngineHost.Until(() => bots().Length == 2, 10));
            Assert.NotNull(server.Accounts.Find("bot1"));
            // Walking counts as any bot being more than half a unit from the origin.
            Assert.True(EngineHost.Until(() => bots().Any(b => Vector3.Distance(b.position, Vector3.zero) > 0.5f), 20));
        }
        finally
        {
            server.Stop();
        }
    }

    private static int Stored(Account account, string itemKey)
    {
        // Count of an item in the account's stored state, or 0 when items, the key or count is
        // absent.
        return (int?)account.State["items"]?[itemKey]?["count"] ?? 0;
    }

    /// <summary>
    /// VerifyMyself verifies the account; a level up raises its RP; QuickloadSlotA brings back
    /// what QuicksaveSlotA saved; a reset to an episode not bought is refused, and a reset to the
    /// prologue clears the state but for the slots.
    /// </summary>
    [Fact]
    public void TheConsolesQaCommandsChangeTheStoredState()
    {
        ServerHost server = RoomTests.StartGame(18334, 19854);
        try
        {
            Account tester = server.Accounts.Find("tester");
            // The account starts unverified so that VerifyMyself has something to change.
            tester.Activated = false;
            GameCore core = RoomTests.LogIn();
            Assert.False(core.IsVerified());
            Program.Run("cmd VerifyMyself()");
            Assert.True(EngineHost.Until(() => core.IsVerified(), 5));
            Assert.True(tester.Activated);

            int aether = Stored(tester, "CUR_Aether");
            Program.Run("cmd QuicksaveSlotA()");
            // Slot A appears in stored state once the quicksave has reached the server.
            Assert.True(EngineHost.Until(() => tester.State["slots"]?["A"] != null, 5));
            Program.Run("cmd GiveItem(\"CUR_Aether\", 5)");
            Assert.True(EngineHost.Until(() => Stored(tester, "CUR_Aether") == aether + 5, 10));
            Program.Run("cmd QuickloadSlotA()");
            Assert.True(EngineHost.Until(() => Stored(tester, "CUR_Aether") == aether, 5));
            // After the quickload the client is waited on until it reports LoggedIn, its items are
            // ready and its aether equals the saved value.
            Assert.True(EngineHost.Until(() => core.Status == GameStatus.LoggedIn && Item.ItemManager.Instance.IsUserItemsReady
                && (Item.ItemManager.Instance.GetUserItem("CUR_Aether")?.Count ?? 0) == aether, 30));

            bool? answer = null;
            var levelUp = new TADebugLevelUpER(core.SmartFox, ok => answer = ok);
            // Asks for level 3; the server answers true and stores 250 RP.
            levelUp.InitializeData(3);
            levelUp.Send();
            Assert.True(EngineHost.Until(() => answer != null, 5));
            Assert.True(answer);
            Assert.Equal(250, Stored(tester, "CUR_RP"));

            answer = null;
            // EP01_A is an episode tester has not bought, so the reset is refused and RP stays at
            // 250.
            core.DEBUG_ResetUser(EpisodeCode.EP01_A, ok => answer = ok);
            Assert.True(EngineHost.Until(() => answer != null, 5));
            Assert.False(answer);
            Assert.Equal(250, Stored(tester, "CUR_RP"));

            // The prologue reset zeroes RP and sets episode EP00 but keeps slot A, then the client
            // transitions back to NML_Town, which the server records as the last joined room.
            Program.Run("cmd ResetPlayerToPrologue()");
            Assert.True(EngineHost.Until(() => Stored(tester, "CUR_RP") == 0, 5));
            Assert.Equal("EP00", (string)tester.State["episode"]["code"]);
            Assert.NotNull(tester.State["slots"]["A"]);
            Assert.True(EngineHost.Until(() => Transition.TransitionManager.IsTransitioning, 10));
            Assert.True(EngineHost.Until(() => RoomTests.InRoom("NML_Town"), 30));
            Assert.Equal("NML_Town", server.GetEndpoint("Local 1").GetZone("Aetherlight").FindUser("tester").LastJoinedRoom.Name);
        }
        finally
        {
            server.Stop();
        }
    }
}
