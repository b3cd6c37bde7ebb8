using System.Collections.Generic;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// The postman's journal: the journal item used from the inventory bar on the player opens the
/// viewer, which holds the pages given as books by episode, each opening on its sections and pages.
/// </summary>
public class JournalTests
{
    /// <summary>
    /// Hierarchy prefix of the opened viewer; Click prepends it, so paths passed to Click are
    /// relative to the viewer.
    /// </summary>
    private const string Viewer = "UI(Clone)/Camera/UIJournalViewer(Clone)/";

    private static void Give(params string[] itemKeys)
    {
        foreach (string itemKey in itemKeys)
        {
            Program.Run("cmd GiveItem(\"" + itemKey + "\",1)");
            // Each grant waits up to 10 seconds for the room to settle before the next is sent, so
            // the grants reach the game one at a time.
            Assert.True(EngineHost.Until(RoomTests.Settled, 10));
        }
    }

    /// <summary>The journal, picked from the bar, dropped on the player.</summary>
    private static UIJournalViewer OpenJournal()
    {
        EngineHost.Seconds(0.5f);
        Program.Run("click " + RoomTests.BarItem("ITM_PostmansJournal"));
        Program.Run("click LocalPlayer");
        Assert.True(EngineHost.Until(() => Object.FindObjectOfType<UIJournalViewer>() != null, 5));
        // A further second of frames passes after the viewer appears and before it is returned to
        // the helpers that read it.
        EngineHost.Seconds(1f);
        return Object.FindObjectOfType<UIJournalViewer>();
    }

    private static List<string> Children(Component layout)
    {
        return layout.transform.Cast<Transform>().Select(t => t.name).ToList();
    }

    private static Dictionary<string, string> Books(UIJournalViewer viewer)
    {
        // ToDictionary throws on a repeated book name, so duplicate books fail the test instead of
        // merging into one entry.
        return viewer.uiTableChapter.GetComponentsInChildren<ClickableUIItem>().ToDictionary(b => b.name, b => b.Title.text);
    }

    private static List<string> PageHeaders(UIJournalViewer viewer)
    {
        return viewer.uiGridPages.GetComponentsInChildren<Module>().Select(m => m.HeaderLabel.text).ToList();
    }

    private static void Click(string path)
    {
        Program.Run("click " + Viewer + path);
        EngineHost.Seconds(1f);
    }

    [Fact]
    public void TheJournalShowsThePagesGivenByEpisodeAndSection()
    {
        ServerHost server = RoomTests.StartGame(18261, 19921);
        try
        {
            RoomTests.LogIn();
            Give("ITM_PostmansJournal", "PJ_E01_S01_P01", "PJ_E01_S01_P02", "PJ_E02_S01_P01");
            UIJournalViewer viewer = OpenJournal();

            Assert.Equal(new Dictionary<string, string> { { "EPISODE - E01", "Episode 1: Lost Letters" }, { "EPISODE - E02", "Episode 2: The Clock Tower" } }, Books(viewer));

            Click("ScrollView/Episodes/EPISODE - E01");
            // Distinct drops repeated child names, so this checks which sections are listed rather
            // than how many objects bear each name; the reopened-journal test compares without it.
            Assert.Equal(new[] { "SECTION - S01" }, Children(viewer.uiTableSection).Distinct());

            Click("ScrollView/Sections/SECTION - S01");
            Assert.Equal(new[] { "A Letter Never Sent", "The Sorting Room", "Postscript" }, PageHeaders(viewer));

            Click("Menu/EpisodesButton");
            // Returning to the episodes list clears both the section table and the page grid.
            Assert.Empty(Children(viewer.uiTableSection));
            Assert.Empty(PageHeaders(viewer));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// Closing the journal unloads its pages' bundles; opened again, it loads them anew and holds
    /// a page given in between, in its own section.
    /// </summary>
    [Fact]
    public void AReopenedJournalHoldsAPageGivenSinceItWasClosed()
    {
        ServerHost server = RoomTests.StartGame(18262, 19922);
        try
        {
            RoomTests.LogIn();
            Give("ITM_PostmansJournal", "PJ_E01_S01_P01");
            OpenJournal();
            Click("Menu/CloseButton");
            // Closing destroys the viewer, so the second OpenJournal gets a new instance created
            // after the extra page was given.
            Assert.Null(Object.FindObjectOfType<UIJournalViewer>());

            Give("PJ_E01_S02_P01");
            UIJournalViewer viewer = OpenJournal();
            Assert.Equal(new Dictionary<string, string> { { "EPISODE - E01", "Episode 1: Lost Letters" } }, Books(viewer));

            Click("ScrollView/Episodes/EPISODE - E01");
            Assert.Equal(new[] { "SECTION - S01", "SECTION - S02" }, Children(viewer.uiTableSection));
            Click("ScrollView/Sections/SECTION - S02");
            Assert.Equal(new[] { "Rounds at Dawn" }, PageHeaders(viewer));
        }
        finally
        {
            server.Stop();
        }
    }
}
