using System.Linq;
using System.Xml.Linq;
using GameServerStandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// Tracking, the loading tips and the tutorial after a login, from the scene the start builds, against the server
/// stand-in's HTTP API (the tips file and the log collector, whose host names are mapped to it).
/// </summary>
public class TrackingTests
{
    /// <summary>
    /// A quit is held until the session's log file has gone up, gzipped, to the log collector; then the game quits.
    /// The log holds the session's lines under the user's id, and Segment got the session's events once the user was
    /// known.
    /// </summary>
    [Fact]
    public void AQuitUploadsTheSessionsLogBeforeTheGameEnds()
    {
        ServerHost server = RoomTests.StartGame(18321, 19861);
        try
        {
            RoomTests.LogIn();
            Singleton<GameCore>.Instance.Quit();
            Assert.False(EngineHost.QuitRequested);
            Assert.True(EngineHost.Until(() => EngineHost.QuitRequested, 10));

            string log = string.Join("\n", server.LogUploads);
            Assert.Contains("userid=[tester] Info: [GameCore] Quitting", log);
            Assert.Contains("userid=[tester] Event: SessionEndGame", log);
            Assert.Contains(Segment.Analytics.Client.Actions, a => a.Type == "track" && a.UserId == "tester");
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// The loading screen of a transition shows a tip of the main quest's group: the prologue's ("MQ_P"), from the
    /// tips file the server serves.
    /// </summary>
    [Fact]
    public void TheLoadingScreenShowsATipOfTheMainQuestsGroup()
    {
        ServerHost server = RoomTests.StartGame(18322, 19862);
        try
        {
            RoomTests.LogIn();
            Program.Run("click mainAsset(Clone)/Ground 8,0,0");
            string tip = null;
            Assert.True(EngineHost.Until(() => (tip = LoginScreenTests.Text("UI (loading)(Clone)/Visuals/Tip")) != null, 20));

            XElement group = XDocument.Load(server.Settings.PathOf("tips.xml")).Root.Elements("M").Single(m => (string)m.Attribute("N") == "MQ_P");
            Assert.Contains(tip, group.Elements("T").Select(t => (string)t.Element("C")));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// A first login's tutorial leads to the inventor (the dot trail to him), and in his dialogue the pointer shows
    /// where to click on; TutorialOff stops it: neither the player's answer nor the lines after it get a pointer.
    /// </summary>
    [Fact]
    public void TheTutorialPointsTheFirstLoginOnUntilItIsSwitchedOff()
    {
        ServerHost server = RoomTests.StartGame(18323, 19863);
        try
        {
            RoomTests.LogIn();
            TapHelper tap = Object.FindObjectOfType<TapHelper>();
            ArrowHelper arrow = Object.FindObjectOfType<ArrowHelper>();
            Assert.Equal("NPC_Inventor", arrow.targetObject.name);
            Assert.True(arrow.arrowHelperShowing);
            Assert.Equal(TapHelper.HelperStates.TapWorldObject, TapHelper.state);

            const string Phrase = "UI(Clone)/Camera/UIBanterPanel(Clone)/Dialog/Phrase";
            Program.Run("click DynamicProps/NPC_Inventor");
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text(Phrase + "/Label") != null, 10));
            Assert.True(EngineHost.Until(() => TapHelper.state == TapHelper.HelperStates.TapNguiObject && tap.tapSymbol.activeSelf, 5));
            Assert.Equal("Border", tap.target.name);
            Assert.Null(arrow.targetObject);

            // Off, the pointer goes with the next line, and neither the player's answer nor the line after it gets one.
            Program.Run("cmd TutorialOff()");
            EngineHost.Seconds(1f);
            Program.Run("click " + Phrase + "/Next");
            EngineHost.Seconds(1f);
            Program.Run("click UI(Clone)/Camera/UIBanterPanel(Clone)/Dialog/Choices/Choice1");
            EngineHost.Seconds(5f);
            Assert.Equal("Sorry, not now.", LoginScreenTests.Text(Phrase + "/Label"));
            Assert.Equal(TapHelper.HelperStates.Off, TapHelper.state);
            Program.Run("click " + Phrase + "/Next");
            EngineHost.Seconds(5f);
            Assert.Equal("Come back when you have a moment.", LoginScreenTests.Text(Phrase + "/Label"));
            Assert.Equal(TapHelper.HelperStates.Off, TapHelper.state);
            Assert.False(tap.tapSymbol.activeSelf);
        }
        finally
        {
            server.Stop();
        }
    }
}
