using System.Text.Json.Nodes;
using GameServerStandIn;
using QuestSystem;
using UnityEngine;
using Xunit;

/// <summary>
/// Talking to the inventor and the quests, from the scene the start builds and its input lines,
/// against the server stand-in's quests, NPCs and the account's stored state.
/// </summary>
public class QuestTests
{
    private const string Dialog = "UI(Clone)/Camera/UIBanterPanel(Clone)/Dialog";

    /// <summary>A click on a UI object once its buttons take clicks again (a choice waits a moment).</summary>
    private static void Click(string path)
    {
        EngineHost.Seconds(1f);
        Program.Run("click " + path);
    }

    private static string Say()
    {
        return LoginScreenTests.Text(Dialog + "/Phrase/Label");
    }

    private static JsonNode Stored(ServerHost server, string part, string key)
    {
        return server.Accounts.Find("tester").State[part]?[key];
    }

    /// <summary>The state of a user who has played the prologue so far: its quests and the tools it gave.</summary>
    private static void Seed(ServerHost server, string quests)
    {
        server.Accounts.Find("tester").State = JsonNode.Parse("{ \"quests\": " + quests + ", \"items\": { \"ITM_Telegraph\": { \"count\": 1 }, "
            + "\"ITM_RPContainer\": { \"count\": 1 }, \"ITM_AetherMeter\": { \"count\": 1 } } }").AsObject();
    }

    /// <summary>
    /// A first login gets the prologue; the inventor's question leaves the task open when the
    /// player declines, and completes it when the player agrees.
    /// </summary>
    [Fact]
    public void ADialogueChoiceCompletesTheTask()
    {
        ServerHost server = RoomTests.StartGame(18271, 19901);
        try
        {
            RoomTests.LogIn();
            Quest quest = QuestManager.Instance.MainQuest;
            Assert.Equal("MQ_Prologue", quest.QuestKey);
            Assert.Equal("T1", quest.CurrentTask.key);

            Program.Run("click DynamicProps/NPC_Inventor");
            Assert.True(EngineHost.Until(() => Say() == "Ah, a new face! I am the inventor of this town's lamps.", 10));
            Click(Dialog + "/Phrase/Next");
            Assert.Equal("Not now", LoginScreenTests.Text(Dialog + "/Choices/Choice1/Label"));
            Click(Dialog + "/Choices/Choice1");
            Assert.Equal("Sorry, not now.", Say());
            Click(Dialog + "/Phrase/Next");
            Assert.Equal("Come back when you have a moment.", Say());
            Click(Dialog + "/Phrase/Next");
            Assert.True(EngineHost.Until(() => Say() == null, 5));
            Assert.Equal("T1", quest.CurrentTask.key);

            Program.Run("click DynamicProps/NPC_Inventor");
            Assert.True(EngineHost.Until(() => Say() != null, 10));
            Click(Dialog + "/Phrase/Next");
            Click(Dialog + "/Choices/Choice0");
            Click(Dialog + "/Phrase/Next");
            Assert.Equal("Splendid! The Business District is east of here.", Say());
            Assert.Equal("T2", quest.CurrentTask.key);
            Click(Dialog + "/Phrase/Next");
            Assert.True(EngineHost.Until(() => Say() == null && RoomTests.Settled(), 10));
            Assert.Contains("curTask='T2'", (string)Stored(server, "quests", "MQ_Prologue")["details"]);
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// The prologue from the Business District on: the gear found there completes it, it is
    /// handed in with its rewards and its commands, and the next main quest is the prologue's end,
    /// whose paywall shows next: Episode 1 is not owned.
    /// </summary>
    [Fact]
    public void TheMainQuestIsHandedInWithItsRewardsThenThePaywallShows()
    {
        ServerHost server = RoomTests.StartGame(18272, 19902);
        try
        {
            Seed(server, "{ \"MQ_Prologue\": { \"status\": \"S\", \"details\": \"<progress curTask='T2'/>\" } }");
            RoomTests.LogIn();
            Program.Run("click mainAsset(Clone)/Ground 8,0,0");
            Assert.True(EngineHost.Until(() => RoomTests.InRoom("NML_BusinessDistrict"), 30));
            Assert.Equal("T3", QuestManager.Instance.MainQuest.CurrentTask.key);

            Program.Run("click DynamicProps/PRP_Gear01");
            const string complete = "UI(Clone)/Camera/UISideQuestCompletePanel(Clone)";
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text(complete + "/Title") == "A Gear Gone Missing", 20));
            Assert.Equal("MQ_PrologueEnd", QuestManager.Instance.MainQuest.QuestKey);
            Assert.True(EngineHost.Until(() => RoomTests.Settled(), 20));
            Assert.Equal("50", LoginScreenTests.Text(complete + "/Rewards/Grid/RP/Amount"));
            Assert.Equal("H", (string)Stored(server, "quests", "MQ_Prologue")["status"]);
            Assert.Equal(50, (int)Stored(server, "items", "CUR_RP")["count"]);
            Assert.Equal(10, (int)Stored(server, "items", "CUR_Aether")["count"]);
            Assert.Equal(1, (int)Stored(server, "items", "QST_Gear")["count"]);
            Assert.Contains("state=\"On\"", (string)Stored(server, "rooms", "NML_Town"));

            Click(complete + "/Close");
            Assert.True(EngineHost.Until(() => UIGamePanelManager.Instance.IsPanelShowing<UIEpisodePaywallPanel>(), 10));
            Assert.True(QuestManager.Instance.MainQuest.IsEndEpisodeQuest);
            Assert.Equal("S", (string)Stored(server, "quests", "MQ_PrologueEnd")["status"]);
            Assert.False(Singleton<PermissionManager>.Instance.HasEpisode(QuestManager.Instance.NextEpisode.Code));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// At the prologue's end, Episode 1 stays locked: its quest icon opens the paywall, the server
    /// will not start the episode (not when the client claims a permission, not once the prologue
    /// is ended), gives no quest of it and refuses to start one (the client then drops the
    /// connection, as on any refused transaction).
    /// </summary>
    [Fact]
    public void TheNextEpisodeStaysLockedWithoutItsPermission()
    {
        ServerHost server = RoomTests.StartGame(18273, 19903);
        try
        {
            Seed(server, "{ \"MQ_Prologue\": { \"status\": \"H\" }, \"MQ_PrologueEnd\": { \"status\": \"S\" } }");
            GameCore core = RoomTests.LogIn();
            Assert.Equal(EpisodeCode.EP00, QuestManager.Instance.CurrentEpisode.Code);
            Assert.Equal(EpisodeCode.EP01_A, QuestManager.Instance.NextEpisode.Code);
            Assert.True(EngineHost.Until(() => RoomTests.Settled(), 10));
            Click("UI(Clone)/Camera/UIHUDPanel(Clone)/QuestIcons/Icon0");
            Assert.True(UIGamePanelManager.Instance.IsPanelShowing<UIEpisodePaywallPanel>());

            bool? started = null;
            core.SendUserVariableUpdate("permission", PermissionCode.AllEpisodes, Sfs2X.Entities.Variables.VariableType.STRING);
            new TAStartNextEpisodeER(core.SmartFox, ok => started = ok).Send();
            Assert.True(EngineHost.Until(() => started != null, 10));
            Assert.False(started);
            Assert.False(Singleton<PermissionManager>.Instance.HasEpisode(EpisodeCode.EP01_A));

            bool ended = false;
            QuestManager.Instance.EndEpisode(EpisodeCode.EP00, ok => ended = ok);
            Assert.True(EngineHost.Until(() => ended && RoomTests.Settled(), 10));
            Assert.True((bool)Stored(server, "episode", "ended"));
            started = null;
            new TAStartNextEpisodeER(core.SmartFox, ok => started = ok).Send();
            Assert.True(EngineHost.Until(() => started != null, 10));
            Assert.False(started);

            Quest next = null;
            bool answered = false;
            TAExtensionRequestUtility.GetNextMainQuest(core.SmartFox, q => { next = q; answered = true; });
            Assert.True(EngineHost.Until(() => answered, 10));
            Assert.Null(next);
            Assert.Equal(EpisodeCode.EP00, QuestManager.Instance.CurrentEpisode.Code);

            Program.Run("cmd StartQuest(MQ_EP01_Arrival)");
            Assert.True(EngineHost.Until(() => core.Status == GameStatus.Disconnected, 10));
            Assert.Null(Stored(server, "quests", "MQ_EP01_Arrival"));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// The job board in town lists the missions; one claimed there is done on entering the
    /// Business District and handed in with its rewards.
    /// </summary>
    [Fact]
    public void ASideQuestTakenFromTheJobBoardIsCompleted()
    {
        ServerHost server = RoomTests.StartGame(18274, 19904);
        try
        {
            RoomTests.LogIn();
            const string board = "UI(Clone)/Camera/UIJobBoardPanel(Clone)";
            Program.Run("click DynamicProps/PRP_JobBoard01");
            string widget = board + "/Slots/Slot0/UIBoardWidget(Clone)/Visual";
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text(board + "/Slots/Slot1/UIBoardWidget(Clone)/Visual/Title") == "Aether Saver", 10));
            Assert.Equal("A Parcel for the District", LoginScreenTests.Text(widget + "/Title"));

            Click(widget);
            Assert.Equal("Carry a parcel to the Business District.", LoginScreenTests.Text(board + "/Details/UIBoardDetailPanel(Clone)/Description"));
            Click(board + "/Details/UIBoardDetailPanel(Clone)/Claim");
            Assert.True(EngineHost.Until(() => QuestManager.Instance.FindAcceptedQuest("SQ_Parcel") != null && RoomTests.Settled(), 10));
            Assert.Equal("S", (string)Stored(server, "quests", "SQ_Parcel")["status"]);
            Click(board + "/Close");

            Program.Run("click mainAsset(Clone)/Ground 8,0,0");
            const string complete = "UI(Clone)/Camera/UISideQuestCompletePanel(Clone)";
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text(complete + "/Title") == "A Parcel for the District" && RoomTests.Settled(), 30));
            Assert.True(EngineHost.Until(() => RoomTests.InRoom("NML_BusinessDistrict"), 30));
            Assert.Equal("H", (string)Stored(server, "quests", "SQ_Parcel")["status"]);
            Assert.Equal(15, (int)Stored(server, "items", "CUR_RP")["count"]);
        }
        finally
        {
            server.Stop();
        }
    }
}
