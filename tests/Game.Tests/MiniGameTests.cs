using System.Linq;
using System.Xml.Linq;
using GameServerStandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// The mini-games on props, played from the start's input lines, against the server stand-in's rooms and the
/// account's stored prop states.
/// </summary>
public class MiniGameTests
{
    private static void Line(string line) => CraftingTests.Line(line);

    /// <summary>Logs in and goes to the room (by the console's ChangeRoom, unless it is the first room).</summary>
    private static void EnterRoom(string roomKey)
    {
        RoomTests.LogIn();
        if (roomKey != "NML_Town")
        {
            Line("cmd ChangeRoom(\"" + roomKey + "\")");
            Assert.True(EngineHost.Until(() => RoomTests.InRoom(roomKey), 30));
        }
    }

    /// <summary>The prop's state as the server keeps it for tester (null while it has never changed).</summary>
    private static string Saved(ServerHost server, string roomKey, string propKey)
    {
        string room = (string)server.Accounts.Find("tester").State["rooms"]?[roomKey];
        XElement prop = room == null ? null : XElement.Parse(room).Elements("prop").FirstOrDefault(p => (string)p.Attribute("key") == propKey);
        return (string)prop?.Attribute("state");
    }

    private static T Find<T>(string propKey) where T : Component
    {
        return Object.FindObjectsOfType<Prop>().Single(p => p.propKey == propKey).GetComponentInChildren<T>();
    }

    /// <summary>A click lowers the crane's head, and its chain's material follows the head down; the server keeps the
    /// state.</summary>
    [Fact]
    public void TheCraneLowersItsHeadAndChain()
    {
        ServerHost server = RoomTests.StartGame(18311, 19871);
        try
        {
            EnterRoom("NML_BusinessDistrict");
            CraneController crane = Find<CraneController>("PRP_Crane01");
            Line("click DynamicProps/PRP_Crane01");
            Assert.True(EngineHost.Until(() => Saved(server, "NML_BusinessDistrict", "PRP_Crane01") == "Down", 10));
            EngineHost.Seconds(3f);
            Assert.Equal(1f, crane.craneHeadTransform.localPosition.y, 2);
            Assert.Equal(1f, crane.craneChainRenderer.material.GetVector("_Move").z, 2);
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// Each click pumps more fog into tank A; the tank fills slowly through its pipe, and once it bursts the lever
    /// breaks and the player gets the tank's aether. A burst tank takes no more clicks.
    /// </summary>
    [Fact]
    public void ATankFilledUntilItBurstsBreaksTheLeverAndGivesAether()
    {
        ServerHost server = RoomTests.StartGame(18312, 19872);
        try
        {
            EnterRoom("NML_IsleContainment");
            foreach (string level in new[] { "3", "4", "Bulging", "Burst" })
            {
                Line("click DynamicProps/PRP_TankA");
                Assert.True(EngineHost.Until(() => Saved(server, "NML_IsleContainment", "PRP_TankA") == level, 10));
                Assert.True(EngineHost.Until(() => Saved(server, "NML_IsleContainment", "PRP_PipeA") == "Filling", 5));
                EngineHost.Seconds(8f);
            }
            Assert.Equal("Broked", Saved(server, "NML_IsleContainment", "PRP_TankLever"));
            Assert.Equal(20, CraftingTests.Count(server, "CUR_Aether"));

            Line("click DynamicProps/PRP_TankA");
            EngineHost.Seconds(3f);
            Assert.Equal("Burst", Saved(server, "NML_IsleContainment", "PRP_TankA"));
            Assert.Equal(20, CraftingTests.Count(server, "CUR_Aether"));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// Edmund's racer starts the quest; with the pipe switch on Edmund, the pump switched off too late fills nothing,
    /// and switched off with the needle in the window fills Edmund's balloon: the quest's state holder moves on and
    /// the quest is done.
    /// </summary>
    [Fact]
    public void ThePumpSwitchedOffWithTheNeedleInTheWindowFillsTheBalloon()
    {
        ServerHost server = RoomTests.StartGame(18313, 19873);
        try
        {
            EnterRoom("NML_RacingPit");
            Line("click DynamicProps/PRP_EdmundsRacer");
            Assert.True(EngineHost.Until(() => server.Accounts.Find("tester").State["quests"]["MQ22b_TeamEdmund"] != null, 10));
            for (int i = 0; i < 3; i++)
            {
                Line("click DynamicProps/PRP_AirPipeSwitch");
                EngineHost.Seconds(2f);
            }
            Assert.Equal("Edmund", Saved(server, "NML_RacingPit", "PRP_AirPipeSwitch"));
            // The player walks up to the pump, switches it on and, a while later, off.
            Line("click DynamicProps/PRP_AirPump");
            EngineHost.Seconds(2f);
            Assert.Equal("On", Saved(server, "NML_RacingPit", "PRP_AirPump"));
            Line("click DynamicProps/PRP_AirPump");
            EngineHost.Seconds(1f);
            Assert.Equal("Default", Saved(server, "NML_RacingPit", "PRP_AirPump"));

            // Off 0.6 s after on: the needle has passed the window and begun again from the bottom.
            Line("click DynamicProps/PRP_AirPump");
            EngineHost.Seconds(0.5f);
            Line("click DynamicProps/PRP_AirPump");
            EngineHost.Seconds(1f);
            Assert.Equal("Default", Saved(server, "NML_RacingPit", "PRP_AirPump"));
            Assert.Null(Saved(server, "NML_RacingPit", "MQ22b_QuestManager"));

            // Off 0.3 s after on: the needle is in the window.
            Line("click DynamicProps/PRP_AirPump");
            EngineHost.Seconds(0.2f);
            Line("click DynamicProps/PRP_AirPump");
            Assert.True(EngineHost.Until(() => Saved(server, "NML_RacingPit", "MQ22b_QuestManager") == "MQ22b_T02_PumpBalloons_EdmundDone", 10));
            Assert.True(EngineHost.Until(() => (string)server.Accounts.Find("tester").State["quests"]["MQ22b_TeamEdmund"]["status"] == "H", 10));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>A click on the docked Copper Petal flies its race: each step waits for the driver, and the raced ship
    /// lands; the server keeps it Raced.</summary>
    [Fact]
    public void TheCopperPetalFliesItsRace()
    {
        ServerHost server = RoomTests.StartGame(18314, 19874);
        try
        {
            EnterRoom("NML_RacingPit");
            CopperPetalDriver driver = Find<CopperPetalDriver>("PRP_CopperPetal");
            Line("click DynamicProps/PRP_CopperPetal");
            Assert.True(EngineHost.Until(() => driver.targetSpeedPer == 1f, 10));
            Assert.True(driver.raceTrack.activeSelf);
            Assert.False(driver.finishLine.activeSelf);
            Assert.True(EngineHost.Until(() => Saved(server, "NML_RacingPit", "PRP_CopperPetal") == "Raced", 10));
            Assert.True(driver.finishLine.activeSelf);
            Assert.True(EngineHost.Until(() => driver.targetSpeedPer == 0f && driver.HasFinishedPropAcc, 10));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>A click unlocks the bridge lens (the server keeps it unlocked) and shows its buttons; the lens turns
    /// one step either side at most.</summary>
    [Fact]
    public void TheBridgeLensTurnsOneStepEitherSide()
    {
        ServerHost server = RoomTests.StartGame(18315, 19875);
        try
        {
            EnterRoom("NML_RacingPit");
            const string controls = "DynamicProps/PRP_BridgeLens/States/Unlocked/Controls/";
            Transform lens = Find<BridgeLensController>("PRP_BridgeLens").transform.Find("Lens");
            Line("click DynamicProps/PRP_BridgeLens");
            Assert.True(EngineHost.Until(() => Saved(server, "NML_RacingPit", "PRP_BridgeLens") == "Unlocked", 10));
            // Each turn starts after a delay and tweens for a second; a turn past one step is refused.
            foreach (string button in new[] { "RightButton", "RightButton" })
            {
                Line("click " + controls + button);
                EngineHost.Seconds(3f);
            }
            Assert.Equal(30f, lens.localEulerAngles.z, 1);
            foreach (string button in new[] { "LeftButton", "LeftButton", "LeftButton" })
            {
                Line("click " + controls + button);
                EngineHost.Seconds(3f);
            }
            Assert.Equal(330f, lens.localEulerAngles.z, 1);
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// Aether drawn from the meter and let go over the great engine is donated: the room's aetherLevel rises on the
    /// server, the meter keeps the rest, the donor gets RP, and the DonatedAether event completes the mission.
    /// </summary>
    [Fact]
    public void AetherDonatedToTheGreatEngineRaisesTheRoomsAetherLevel()
    {
        ServerHost server = RoomTests.StartGame(18316, 19876);
        try
        {
            EnterRoom("NML_Town");
            Line("cmd StartQuest(\"SQ_FeedTheEngine\")");
            Line("cmd GiveItem(\"CUR_Aether\", 30)");
            EngineHost.Seconds(2f);
            Line("drag UI(Clone)/Camera/UIHUDPanel(Clone)/Aether DynamicProps/PRP_GreatEngine01 2");
            EngineHost.Seconds(2f);
            ServerRoom town = server.GetEndpoint("Local 1").GetZone("Aetherlight").Rooms.Single(r => r.Name == "NML_Town");
            double level = town.Variables["aetherLevel"].GetDoubleValue();
            Assert.InRange(level, 20.0, 21.0);
            Assert.Equal(Mathf.RoundToInt(30 - (float)level), CraftingTests.Count(server, "CUR_Aether"));
            Assert.Equal((float)level / 1000f, Find<GreatEngine>("PRP_GreatEngine01").greatEngineAnimation["WingsAction"].speed, 3);
            Assert.True(EngineHost.Until(() => (string)server.Accounts.Find("tester").State["quests"]["SQ_FeedTheEngine"]?["status"] == "H", 10));
            Assert.Equal((int)level + 10, CraftingTests.Count(server, "CUR_RP"));
        }
        finally
        {
            server.Stop();
        }
    }
}
