using System.Linq;
using System.Text.Json.Nodes;
using GameServerStandIn;
using Item;
using UnityEngine;
using Xunit;

/// <summary>
/// Items after a login, through the start's scene and input lines: items given through the console
/// reach the inventory bar and unlock their HUD buttons, a held item opens its description and RP levels the
/// player up (aether given through the meter is MiniGameTests'). (A member-only item
/// that the server refuses is StoreTests'.)
/// </summary>
public class ItemTests
{
    private const string Hud = "UI(Clone)/Camera/UIHUDPanel(Clone)";

    /// <summary>The keys of the items the inventory bar shows, in its order.</summary>
    private static string[] BarItems()
    {
        return Object.FindObjectsOfType<InventoryCogSegment>().Where(c => c.CogLink.activeInHierarchy && c.HasItem())
            .OrderBy(c => c.itemListIndex).Select(c => c.uiUserItem.UserItem.ItemKey).ToArray();
    }


    private static void GiveAndWait(string itemKey, int count)
    {
        Program.Run("cmd GiveItem(\"" + itemKey + "\"," + count + ")");
        Assert.True(EngineHost.Until(RoomTests.Settled, 10));
    }

    private static bool IsShown(string path)
    {
        return Object.FindObjectsOfType<Transform>().Any(t => t.gameObject.activeInHierarchy && LoginScreenTests.PathOf(t) == path);
    }


    /// <summary>
    /// The map unlocks its HUD button and joins the bar; the server keeps one (its max) and tells the
    /// client so, and the next login's HUD shows both again.
    /// </summary>
    [Fact]
    public void AGivenItemUnlocksItsButtonAndJoinsTheBar()
    {
        ServerHost server = RoomTests.StartGame(18231, 19981);
        try
        {
            RoomTests.LogIn();
            Assert.False(IsShown(Hud + "/MapButton"));
            Assert.DoesNotContain("ITM_Map", BarItems());

            GiveAndWait("ITM_Map", 2);
            GiveAndWait("WPN_Sabre", 1);
            EngineHost.Frames(2);
            Assert.True(Singleton<GameCore>.Instance.IsMechanicEnabled(GameMechanic.Map));
            Assert.True(IsShown(Hud + "/MapButton"));
            Assert.Equal(new[] { "ITM_Map", "WPN_Sabre" }, BarItems().Where(k => k == "ITM_Map" || k == "WPN_Sabre"));
            Assert.Equal(1, CraftingTests.Count(server, "ITM_Map"));
            Assert.Equal(1, ItemManager.Instance.GetUserItem("ITM_Map").Count);

            Singleton<GameCore>.Instance.Quit();
            Program.InstallBundles(RedeemCodeTests.Root, LoginTests.InitEngine(18231));
            RoomTests.LogIn();
            Assert.True(IsShown(Hud + "/MapButton"));
            Assert.Equal(new[] { "ITM_Map", "WPN_Sabre" }, BarItems().Where(k => k == "ITM_Map" || k == "WPN_Sabre"));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// Holding an item of the bar opens the description of the item it shows now (the map, got
    /// after the rifle, takes the rifle's slot): its name and text, and Use for an item with a use;
    /// a weapon's shows its battle actions from the item definition's behaviour. A click on the
    /// background closes it.
    /// </summary>
    [Fact]
    public void AHeldBarItemShowsItsDescription()
    {
        ServerHost server = RoomTests.StartGame(18232, 19982);
        try
        {
            RoomTests.LogIn();
            GiveAndWait("WPN_Rifle", 1);
            EngineHost.Frames(2);
            GiveAndWait("ITM_Map", 1);
            EngineHost.Frames(2);
            const string panel = "UI(Clone)/Camera/UIItemDescriptionPanel(Clone)";

            Program.Run("press " + RoomTests.BarItem("ITM_Map"));
            EngineHost.Seconds(1f);
            Program.Run("release");
            Assert.Equal("Map", LoginScreenTests.Text(panel + "/Container/Standard/Name"));
            Assert.Equal("A map of the city and the regions around it.", LoginScreenTests.Text(panel + "/Container/Standard/Description"));
            Assert.True(IsShown(panel + "/Container/UseButton"));
            Assert.False(InventoryPanelTouchManager.Instance.Selected);
            Program.Run("click " + panel + "/Background");
            EngineHost.Frames(2);
            Assert.False(IsShown(panel));

            Program.Run("press " + RoomTests.BarItem("WPN_Rifle"));
            EngineHost.Seconds(1f);
            Program.Run("release");
            Assert.Equal("Spark Rifle", LoginScreenTests.Text(panel + "/Container/Battle/Title"));
            Assert.Equal("[000000]Deals[-] [B82603]2[-] [000000]-[-] [B82603]6[-] [FFFB64]Electric [-][000000]damage[-][000000] to target[-]",
                LoginScreenTests.Text(panel + "/Container/Battle/Normal/Description"));
            Assert.Contains("to all enemies", LoginScreenTests.Text(panel + "/Container/Battle/Special/Description"));
            Assert.False(IsShown(panel + "/Container/UseButton"));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// RP past the level's need (the prologue gives the RP gauge that takes it) shows the level-up panel
    /// with the reward of the level left, which the player then holds, and the RP bar moves on to
    /// the new level when the panel is closed.
    /// </summary>
    [Fact]
    public void RPReachingALevelShowsTheLevelUpPanel()
    {
        ServerHost server = RoomTests.StartGame(18234, 19984);
        try
        {
            RoomTests.LogIn();
            Assert.Equal("1", LoginScreenTests.Text(Hud + "/RPBar/Level"));
            GiveAndWait("CUR_RP", 120);
            const string panel = "UI(Clone)/Camera/UILevelUpPanel(Clone)";
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text(panel + "/Level") == "2", 10));
            Assert.Equal("WPN_Sabre", Object.FindObjectsOfType<UIUserItem>().Single(i => i.gameObject.activeInHierarchy && LoginScreenTests.PathOf(i.transform) == panel + "/Rewards/Grid/Item0").UserItem.ItemKey);
            Assert.Equal(1, CraftingTests.Count(server, "WPN_Sabre"));
            Assert.Equal(120, CraftingTests.Count(server, "CUR_RP"));

            EngineHost.Seconds(2f);
            Program.Run("click " + panel + "/HideCollider");
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text(panel + "/Level") == null, 10));
            Assert.Equal("2", LoginScreenTests.Text(Hud + "/RPBar/Level"));
            Assert.Equal(2, StatsManager.Instance.CurrentLevel);
        }
        finally
        {
            server.Stop();
        }
    }
}
