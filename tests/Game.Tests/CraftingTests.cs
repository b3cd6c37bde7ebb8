using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using GameServerStandIn;
using Item;
using UnityEngine;
using Xunit;

/// <summary>
/// Crafting at the crafting table, from the start's input lines, against the server stand-in's items and recipes.
/// </summary>
public class CraftingTests
{
    private const string Panel = "UI(Clone)/Camera/UICraftingPanel(Clone)";
    private const string Page = Panel + "/Pages/Table/A Crafting Page  ";
    private const string Table = Panel + "/CraftingScene/CraftingArea";
    private const string Bar = "UI(Clone)/Camera/UIHUDPanel(Clone)/InventoryBar/Wheel/";

    /// <summary>An input line as the start runs it: the line, then a frame.</summary>
    internal static void Line(string line)
    {
        Program.Run(line);
        EngineHost.Frame();
    }

    private static JsonObject Items(ServerHost server)
    {
        return (JsonObject)server.Accounts.Find("tester").State["items"];
    }

    internal static int Count(ServerHost server, string itemKey)
    {
        return (int?)Items(server)[itemKey]?["count"] ?? 0;
    }

    private static void OpenCraftingTable()
    {
        Line("click UI(Clone)/Camera/UIHUDPanel(Clone)/CraftingButton");
        Assert.True(EngineHost.Until(() => LoginScreenTests.Text(Page + "/CraftOutlay/CraftLabel") != null, 5));
    }

    /// <summary>
    /// The recipe chosen at the table, its ingredients put in from the inventory bar, the aether drawn from the meter
    /// and let go over the table, then hammer time: the server spends the ingredients and the aether, adds the lamp
    /// and keeps the recipe's crafting level.
    /// </summary>
    [Fact]
    public void ACraftedRecipeSpendsItsIngredientsAndAetherOnTheServer()
    {
        ServerHost server = RoomTests.StartGame(18241, 19941);
        try
        {
            RoomTests.LogIn();
            foreach (string item in new[] { "ITM_CraftingTable\",1", "ITM_AetherMeter\",1", "CUR_Aether\",20", "ITM_Cog\",5", "ITM_Lens\",2", "ITM_PocketLamp_Recipe\",1" })
            {
                Line("cmd GiveItem(\"" + item + ")");
            }
            Assert.True(EngineHost.Until(RoomTests.Settled, 10));
            // The aether meter shows a change after 0.9 s.
            EngineHost.Seconds(1f);
            OpenCraftingTable();
            Assert.Equal("Craft", LoginScreenTests.Text(Page + "/CraftOutlay/CraftLabel"));

            Line("click " + Page + "/CraftOutlay/CraftButton");
            Assert.Equal("Pocket Lamp", LoginScreenTests.Text(Panel + "/SelectedItemTitle/Title"));
            Line("click " + Bar + "Cog00/InventoryCogSegment(Clone)/Link/Item");
            Line("click " + Table);
            Line("click " + Bar + "Cog01/InventoryCogSegment(Clone)/Link/Item");
            Line("click " + Table);
            Line("press UI(Clone)/Camera/UIHUDPanel(Clone)/Aether");
            EngineHost.Seconds(1f);
            Line("release " + Table);
            EngineHost.Seconds(1f);
            // Hammer time: a hit a frame until the bar is full.
            for (int hit = 0; hit < 30 && Count(server, "ITM_PocketLamp") == 0; hit++)
            {
                Line("click " + Table);
            }
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text("UI(Clone)/Camera/UIItemGetPanel(Clone)/Default/Name") == "Pocket Lamp", 5));
            Assert.True(EngineHost.Until(RoomTests.Settled, 10));

            Assert.Equal(3, Count(server, "ITM_Cog"));
            Assert.Equal(1, Count(server, "ITM_Lens"));
            Assert.Equal(15, Count(server, "CUR_Aether"));
            Assert.Equal(1, Count(server, "ITM_PocketLamp"));
            Assert.Equal("1", (string)XElement.Parse((string)Items(server)["ITM_PocketLamp_Recipe"]["details"]).Attribute("actualLevel"));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// A recipe that makes a member-only item shows Get Membership, without its craft button, to tester, who is no
    /// member (a login brings the recipe's flag), and the server gives no member-only item to a non-member (it asks for
    /// a membership instead); once the account is a member, the next login shows Craft and the server gives the item.
    /// </summary>
    [Fact]
    public void AMemberOnlyRecipeShowsGetMembershipAndItsItemIsForMembers()
    {
        ServerHost server = RoomTests.StartGame(18242, 19942);
        try
        {
            RoomTests.LogIn();
            Line("cmd GiveItem(\"ITM_CraftingTable\",1)");
            Line("cmd GiveItem(\"ITM_ClockworkBird_Recipe\",1)");
            Assert.True(EngineHost.Until(RoomTests.Settled, 10));
            LogInAgain();

            OpenCraftingTable();
            Assert.Equal("Clockwork Bird", LoginScreenTests.Text(Page + "/Title"));
            Assert.Equal("Get Membership", LoginScreenTests.Text(Page + "/CraftOutlay/CraftLabel"));
            Assert.Empty(Object.FindObjectsOfType<CraftSelectedButton>());
            var bird = new Package(new[] { new PackageItem("ITM_ClockworkBird", 1) });
            ItemManager.Instance.AddPackage(bird);
            Assert.True(EngineHost.Until(RoomTests.Settled, 10));
            Assert.Equal(0, Count(server, "ITM_ClockworkBird"));

            server.Accounts.Find("tester").Membership = true;
            LogInAgain();
            OpenCraftingTable();
            Assert.Equal("Craft", LoginScreenTests.Text(Page + "/CraftOutlay/CraftLabel"));
            ItemManager.Instance.AddPackage(bird);
            Assert.True(EngineHost.Until(RoomTests.Settled, 10));
            Assert.Equal(1, Count(server, "ITM_ClockworkBird"));
        }
        finally
        {
            server.Stop();
        }
    }

    private static GameCore LogInAgain()
    {
        Singleton<GameCore>.Instance.Quit();
        Program.InstallBundles(RedeemCodeTests.Root, LoginTests.InitEngine(18242));
        return RoomTests.LogIn();
    }
}
