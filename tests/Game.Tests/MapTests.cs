/*
 * Walks the map through one long test. The map item is granted and used, and the panel is expected
 * to build two regions. A region click fills the warp panel, and travel moves the player. Console
 * commands and a hand-built ActionMapSetRegionIsKnown then change region states. Each change is
 * read back by reopening the map and, after the action, from the account's stored globals.
 */
using System.Linq;
using GameServerStandIn;
using InteractionSystem.Actions;
using Item;
using UnityEngine;
using Xunit;

/// <summary>
/// The map (ITM_Map): the regions of Resources/Map/Regions.xml, travel through the warp panel, and the regions' states
/// from the console's Map_* commands and ActionMapSetRegionIsKnown, kept in the player's globals.
/// </summary>
public class MapTests
{
    private const string Map = "UI(Clone)/Camera/UIMapPanel(Clone)";

    private static Map.Region Region(string name)
    {
        // Single throws when no region, or more than one, carries the name, which fails the test.
        return Object.FindObjectsOfType<Map.Region>().Single(r => r.name == name);
    }

    private static void OpenMap()
    {
        Assert.True(ItemManager.Instance.TryUseFunctionalItem("ITM_Map"));
        // Two regions is what the map is expected to build; the wait allows 5 seconds, then two
        // more frames run before any region is inspected.
        Assert.True(EngineHost.Until(() => Object.FindObjectsOfType<Map.Region>().Length == 2, 5));
        EngineHost.Frames(2);
    }

    [Fact]
    public void TheMapShowsTheRegionsTravelsAndFollowsTheirStates()
    {
        ServerHost server = RoomTests.StartGame(18281, 19911);
        try
        {
            GameCore core = RoomTests.LogIn();
            Program.Run("cmd GiveItem(\"ITM_Map\",1)");
            // Using the item is attempted only after the map mechanic shows as enabled for the
            // logged-in core.
            Assert.True(EngineHost.Until(() => core.IsMechanicEnabled(GameMechanic.Map), 10));
            OpenMap();
            Assert.True(Region("Town").TravelIconObject.activeSelf);
            Assert.True(Region("BusinessDistrict").GetComponent<BoxCollider>().enabled);

            Program.Run("click " + Map + "/Locations/BusinessDistrict");
            Assert.Equal("Business District", LoginScreenTests.Text(Map + "/WarpPanel/Title"));
            Program.Run("click " + Map + "/WarpPanel/TravelButton");
            Assert.True(EngineHost.Until(() => RoomTests.InRoom("NML_BusinessDistrict"), 30));

            Program.Run("cmd Map_SetExplorableState(\"NML_Town\",false)");
            Program.Run("cmd Map_SetEngineState(\"NML_Town\",true)");
            Program.Run("cmd Map_KnownState(\"NML_BusinessDistrict\",false)");
            EngineHost.Seconds(0.5f);
            OpenMap();
            Assert.False(Region("Town").TravelIconObject.activeSelf);
            Assert.True(Region("Town").EngineObject.activeSelf);
            // With its known state set false, the BusinessDistrict region's collider is off, where
            // it was on before the commands.
            Assert.False(Region("BusinessDistrict").GetComponent<BoxCollider>().enabled);
            Program.Run("click " + Map + "/CloseButton");
            Assert.True(EngineHost.Until(() => Object.FindObjectsOfType<Map.Region>().Length == 0, 5));

            var action = new GameObject("Signpost").AddComponent<ActionMapSetRegionIsKnown>();
            action.regionKey = "NML_BusinessDistrict";
            // The action's state field is private, so reflection sets it; if the field is renamed,
            // GetField returns null and SetValue throws.
            typeof(ActionMapSetRegionIsKnown).GetField("state", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(action, true);
            action.DoAction(null);
            EngineHost.Seconds(0.5f);
            OpenMap();
            Assert.True(Region("BusinessDistrict").GetComponent<BoxCollider>().enabled);
            string globals = (string)server.Accounts.Find("tester").State["globals"];
            // Contains checks only that the key names appear in the globals string, not the values
            // stored under them.
            Assert.Contains("map.NML_Town.explorable", globals);
            Assert.Contains("map.NML_BusinessDistrict.known", globals);

            Program.Run("click " + Map + "/CloseButton");
            Assert.True(EngineHost.Until(() => Object.FindObjectsOfType<Map.Region>().Length == 0, 5));
            Program.Run("click UI(Clone)/Camera/UIHUDPanel(Clone)/MapButton");
            // The HUD MapButton toggles the panel: one click builds the two regions, the next
            // removes them.
            Assert.True(EngineHost.Until(() => Object.FindObjectsOfType<Map.Region>().Length == 2, 5));
            Program.Run("click UI(Clone)/Camera/UIHUDPanel(Clone)/MapButton");
            Assert.True(EngineHost.Until(() => Object.FindObjectsOfType<Map.Region>().Length == 0, 5));
        }
        finally
        {
            server.Stop();
        }
    }
}
