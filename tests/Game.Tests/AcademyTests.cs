using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using EvleNex;
using GameServerStandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// The academy (RA_Bridge) from the start's scene and input lines: the Zeppelin radio takes the player there, the bridge's
/// chapter book and the learning machine start the activities, and a completed activity is rewarded and kept complete by
/// the server.
/// </summary>
public class AcademyTests
{
    private const string Bridge = "UI(Clone)/Camera/BridgePanelController(Clone)";
    private const string Page = Bridge + "/Book/Pages/Page0/Content";
    private const string Engine = "UI(Clone)/Camera/ComparisonEnginePanelController(Clone)";
    private const string Epochs = Engine + "/Engines/mainAsset(Clone)/Epochs";
    private const string Machine = "UI(Clone)/Camera/LearningMachineController(Clone)";
    private const string Theme = "UI(Clone)/Camera/ThemeMachineController(Clone)";
    private const string Complete = "UI(Clone)/Camera/ActivityCompletePanel(Clone)";

    /// <summary>Gives the item through the developer console and waits until the server has it (and, for an item to
    /// pick, until the inventory bar shows it).</summary>
    private static void Give(string itemKey, bool onBar = true)
    {
        Program.Run("cmd GiveItem(\"" + itemKey + "\", 1)");
        Assert.True(EngineHost.Until(() => RoomTests.Settled()
            && (!onBar || OnBar(itemKey)), 10));
    }

    private static bool OnBar(string itemKey)
    {
        return Object.FindObjectsOfType<UIUserItem>().Any(u => u.UserItem != null && u.UserItem.ItemKey == itemKey);
    }

    /// <summary>Picks the item on the inventory bar.</summary>
    private static void Pick(string itemKey)
    {
        Assert.True(EngineHost.Until(() => OnBar(itemKey), 10));
        Program.Run("click " + RoomTests.BarItem(itemKey));
    }

    /// <summary>The Zeppelin radio, picked from the inventory bar and used on the player, takes them to the academy,
    /// where the bridge waits for its chapter; then the player gets the RP container and aether meter that rewards
    /// need.</summary>
    private static void GoToAcademy(bool firstTime = true)
    {
        if (firstTime)
        {
            Give("ITM_ZepplinRadio");
        }
        Pick("ITM_ZepplinRadio");
        Program.Run("click LocalPlayer");
        Assert.True(EngineHost.Until(() => RoomTests.InRoom("RA_Bridge"), 30));
        if (firstTime)
        {
            Give("ITM_RPContainer", false);
            Give("ITM_AetherMeter", false);
        }
        OpenBook();
    }

    /// <summary>Opens the bridge's chapter book once its chapter has come.</summary>
    private static void OpenBook()
    {
        EngineHost.Seconds(0.5f);
        Assert.True(EngineHost.Until(() => IsEnabled(Bridge + "/BookButton"), 10));
        Program.Run("click " + Bridge + "/BookButton");
        Assert.True(EngineHost.Until(() => LoginScreenTests.Text(Page + "/Compare/Entry/Title") != null, 10));
    }

    private static int Count(string itemKey)
    {
        Item.UserItem item = Item.ItemManager.Instance.GetUserItem(itemKey);
        return item != null ? item.Count : 0;
    }

    /// <summary>The user's stored state of an activity (null before its first update).</summary>
    private static JsonNode Stored(ServerHost server, string activityKey)
    {
        return server.Accounts.Find("tester").State["academy"]?["activities"]?[activityKey];
    }

    private static bool IsEnabled(string buttonPath)
    {
        return Object.FindObjectsOfType<UIButton>().Single(b => LoginScreenTests.PathOf(b.transform) == buttonPath).isEnabled;
    }


    /// <summary>Drags the belt's answer with that text onto the picket.</summary>
    private static void DragAnswer(string text, string picket)
    {
        UILabel answer = Object.FindObjectsOfType<UILabel>().Single(l => l.text == text && l.gameObject.activeInHierarchy
            && LoginScreenTests.PathOf(l.transform).StartsWith(Engine + "/ConveyorBelt/"));
        Program.Run("drag " + LoginScreenTests.PathOf(answer.transform.parent) + " " + picket);
        EngineHost.Seconds(0.5f);
    }

    /// <summary>
    /// An answer dragged off its picket to no picket goes back to the belt. An answer dragged onto its picket stays there
    /// when the player goes back to the bridge and returns; once every picket holds its answer the engine is complete:
    /// its rewards are granted and shown, the server keeps it complete, and after a new login the book shows it
    /// complete and won't start it again.
    /// </summary>
    [Fact]
    public void TheComparisonEngineCompletesWithItsRewardsAndStaysComplete()
    {
        ServerHost server = RoomTests.StartGame(18301, 19881);
        try
        {
            RoomTests.LogIn();
            GoToAcademy();
            Program.Run("click " + Page + "/Compare/Entry/Start");
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text(Epochs + "/Epoch1/Story") != null, 10));
            EngineHost.Seconds(0.5f);
            DragAnswer("A promise is kept", Epochs + "/Epoch1/Set/Picket");
            Program.Run("click " + Epochs + "/Epoch1/Story");
            Program.Run("drag " + Epochs + "/Epoch1/Set/Picket " + Epochs + "/Epoch1/Story");
            EngineHost.Seconds(0.5f);
            Assert.Contains(Object.FindObjectsOfType<UILabel>(), l => l.text == "A promise is kept" && l.gameObject.activeInHierarchy
                && LoginScreenTests.PathOf(l.transform).StartsWith(Engine + "/ConveyorBelt/"));
            DragAnswer("A journey begins", Epochs + "/Epoch1/Set/Picket");
            Assert.Equal("A journey begins", LoginScreenTests.Text(Epochs + "/Epoch1/Set/Picket/Label"));

            Program.Run("click " + Engine + "/BridgeButton");
            OpenBook();
            Program.Run("click " + Page + "/Compare/Entry/Start");
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text(Epochs + "/Epoch1/Set/Picket/Label") == "A journey begins", 10));
            EngineHost.Seconds(0.5f);
            Assert.Null(LoginScreenTests.Text(Complete + "/RP"));

            int rp = Count("CUR_RP"), aether = Count("CUR_Aether");
            DragAnswer("A promise is kept", Epochs + "/Epoch2/Set/Picket");
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text(Complete + "/RP") == "50 ", 10));
            Assert.Equal("10 ", LoginScreenTests.Text(Complete + "/Aether"));
            Assert.True(EngineHost.Until(() => (bool?)Stored(server, "RA_CH01_Compare")?["isComplete"] == true, 10));
            Assert.Equal(rp + 50, Count("CUR_RP"));
            Assert.Equal(aether + 10, Count("CUR_Aether"));

            Singleton<GameCore>.Instance.Quit();
            Program.InstallBundles(RedeemCodeTests.Root, LoginTests.InitEngine(18301));
            RoomTests.LogIn();
            GoToAcademy(false);
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text(Page + "/Compare/Entry/Complete") == "Complete", 10));
            Assert.False(IsEnabled(Page + "/Compare/Entry/Start"));
            Assert.Equal(rp + 50, Count("CUR_RP"));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// The workbook opens its worksheet; a wrong code is refused, the worksheet's code completes it with the code's aether
    /// and the activity's RP. Action learning waits for the workbook: once it is complete, the bridge (after the portal
    /// at the deck's end to the town, and the radio back) opens it.
    /// </summary>
    [Fact]
    public void TheWorkbooksCodeCompletesItAndOpensActionLearning()
    {
        ServerHost server = RoomTests.StartGame(18302, 19882);
        try
        {
            RoomTests.LogIn();
            GoToAcademy();
            Assert.False(IsEnabled(Page + "/Action/Entry/Start"));
            Program.Run("click " + Page + "/Workbook/Entry/Start");

            Program.Run("type " + Page + "/Workbook/Entry/Code ROADLONG");
            Program.Run("click " + Page + "/Workbook/Entry/Redeem");
            Assert.Contains("incorrect", LoginScreenTests.Text(Page + "/Workbook/Entry/Log"));
            Assert.Null(LoginScreenTests.Text(Page + "/Workbook/Entry/Complete"));

            int rp = Count("CUR_RP"), aether = Count("CUR_Aether");
            Program.Run("type " + Page + "/Workbook/Entry/Code longroad");
            Program.Run("click " + Page + "/Workbook/Entry/Redeem");
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text(Page + "/Workbook/Entry/Complete") == "Complete", 10));
            Assert.True(EngineHost.Until(() => (bool?)Stored(server, "RA_CH01_Workbook")?["isComplete"] == true, 10));
            Assert.Equal(rp + 20, Count("CUR_RP"));
            Assert.Equal(aether + 5, Count("CUR_Aether"));

            Program.Run("click mainAsset(Clone)/Ground 0,0,-5.5");
            Assert.True(EngineHost.Until(() => RoomTests.InRoom("NML_Town"), 30));
            GoToAcademy(false);
            Assert.True(IsEnabled(Page + "/Action/Entry/Start"));
            Program.Run("click " + Page + "/Action/Entry/Start");
            Assert.Equal("Action Your Learnings", LoginScreenTests.Text("UI(Clone)/Camera/ActionLearningPanel(Clone)/Title"));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// The learning key of chapter 2 loads it in the learning machine: the fiction engine, whose completion the game
    /// leaves to the console. UnlockNextRAActivity marks it complete without rewards and the theme machine it opens gets
    /// its card. A wrong answer is a dead end back to the first question; the right one's feedback question grants its
    /// reward once, and the machine's end completes the activity with its rewards, kept by the server.
    /// </summary>
    [Fact]
    public void UnlockingTheNextActivityOpensTheThemeMachineWhichCompletes()
    {
        ServerHost server = RoomTests.StartGame(18303, 19883);
        try
        {
            RoomTests.LogIn();
            GoToAcademy();
            Program.Run("click " + Bridge + "/LearningMachineButton");
            EngineHost.Seconds(0.5f);
            Give("ITM_LearningKey_RA_CH02");
            Pick("ITM_LearningKey_RA_CH02");
            Program.Run("click " + Machine + "/KeyHole");
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text(Machine + "/Activities/RA_CH02_Fiction/Title") == "Fact or Fiction Engine", 10));
            Assert.Equal("SIGNS ON THE WAY", LoginScreenTests.Text(Machine + "/Header/Title"));
            Assert.Null(LoginScreenTests.Text(Machine + "/Activities/RA_CH02_Theme/Title"));

            int rp = Count("CUR_RP"), aether = Count("CUR_Aether");
            Program.Run("cmd UnlockNextRAActivity()");
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text(Machine + "/Activities/RA_CH02_Theme/Title") == "Mean Machine", 10));
            Assert.Equal("Complete", LoginScreenTests.Text(Machine + "/Activities/RA_CH02_Fiction/Completed"));
            Assert.Equal(true, (bool?)Stored(server, "RA_CH02_Fiction")["isComplete"]);
            Assert.Equal(rp, Count("CUR_RP"));

            Program.Run("click " + Machine + "/Activities/RA_CH02_Theme/Open");
            Assert.Equal("What kept the traveller going?", LoginScreenTests.Text(Theme + "/Question"));
            Program.Run("click " + Theme + "/Choices/Choice1");
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text(Theme + "/Question") == "Not quite. Think again.", 5));
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text(Theme + "/Choices/Choice0/Piece/Label") == "A promise", 5));
            Program.Run("click " + Theme + "/Choices/Choice0");
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text(Theme + "/Question") == "Yes: a promise worth keeping.", 5));
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text(Complete + "/RP") == "40 ", 5));
            Assert.True(EngineHost.Until(() => (bool?)Stored(server, "RA_CH02_Theme")?["isComplete"] == true, 10));
            Assert.Equal(rp + 5 + 40, Count("CUR_RP"));
            Assert.Equal(aether + 5, Count("CUR_Aether"));
            Assert.Equal("Complete", LoginScreenTests.Text(Machine + "/Activities/RA_CH02_Theme/Completed"));
            XElement claimed = XElement.Parse((string)Stored(server, "RA_CH02_Theme")["details"]);
            Assert.Equal(new[] { "1" }, claimed.Elements("RewardClaimed").Select(e => (string)e.Attribute("Id")));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// A chapter closed to the user opens when UNLOCK_RA_CHAPTER comes (as its quest's hand-in sends it); the key box
    /// then gives its learning key, as the quest is handed in, and the key loads the chapter in the learning machine.
    /// </summary>
    [Fact]
    public void AQuestsHandInUnlocksItsChapterWhoseKeyLoadsIt()
    {
        ServerHost server = RoomTests.StartGame(18304, 19884);
        try
        {
            server.Data.Quests.Add(new XElement("quest", new XAttribute("key", "QST_HomeAgain"), new XAttribute("type", "SIDE"),
                new XAttribute("name", "Home Again"), new XElement("defn", new XAttribute("raChapter", "RA_CH03"))));
            server.Accounts.Find("tester").State["quests"] = new JsonObject { ["QST_HomeAgain"] = new JsonObject { ["status"] = "H" } };
            GameCore core = RoomTests.LogIn();

            var loader = new EvleNexLoader();
            loader.LoadUnlockedChapterDefinitions();
            System.Collections.Generic.IEnumerable<ChapterDefinition> chapters = null;
            Assert.True(EngineHost.Until(() => loader.TryGetUnlockedChapterDefinitions(out chapters), 10));
            Assert.DoesNotContain("RA_CH03", chapters.Select(c => c.Key));

            bool? unlocked = null;
            TAExtensionRequestUtility.UnlockRAChapter(core.SmartFox, r => unlocked = r, "RA_CH03");
            Assert.True(EngineHost.Until(() => unlocked == true, 10));
            loader.LoadUnlockedChapterDefinitions(true);
            Assert.True(EngineHost.Until(() => loader.TryGetUnlockedChapterDefinitions(out chapters) && chapters.Any(c => c.Key == "RA_CH03"), 10));

            GoToAcademy();
            Program.Run("click DynamicProps/PRP_LearningKeys");
            Assert.True(EngineHost.Until(() => Count("ITM_LearningKey_RA_CH03") == 1, 10));
            Assert.True(EngineHost.Until(RoomTests.Settled, 10));
            Assert.Equal(1, (int)server.Accounts.Find("tester").State["items"]["ITM_LearningKey_RA_CH03"]["count"]);

            Program.Run("click " + Bridge + "/LearningMachineButton");
            EngineHost.Seconds(0.5f);
            Pick("ITM_LearningKey_RA_CH03");
            Program.Run("click " + Machine + "/KeyHole");
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text(Machine + "/Header/Title") == "HOME AGAIN", 10));
            Assert.Equal("Action Learning Center", LoginScreenTests.Text(Machine + "/Activities/RA_CH03_Action/Title"));
        }
        finally
        {
            server.Stop();
        }
    }
}
