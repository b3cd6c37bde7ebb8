using System.Text.Json.Nodes;
using GameServerStandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// The wardrobe after a login, from the start's input lines: clothes worn from the inventory bar,
/// dyed with a dye held over them, kept by the server for the next login.
/// </summary>
public class WardrobeTests
{
    private const string Wardrobe = "UI(Clone)/Camera/WardrobeManagerPanel(Clone)/";
    private const string Red = "RGBA(0.933, 0.000, 0.000, 1.000)";

    /// <summary>Logs in, gets the wardrobe, a hat and two dyes, and opens the wardrobe by using it
    /// on the player.</summary>
    private static void OpenWardrobe()
    {
        RoomTests.LogIn();
        Program.Run("cmd GiveItem(\"ITM_Wardrobe\",1)");
        Program.Run("cmd GiveItem(\"HAT_Bowler\",1)");
        Program.Run("cmd GiveItem(\"DYE_RedGold\",2)");
        Assert.True(EngineHost.Until(() => Item.ItemManager.Instance.GetUserItem("DYE_RedGold") != null && RoomTests.Settled(), 10));
        EngineHost.Seconds(1f);
        Program.Run("click " + RoomTests.BarItem("ITM_Wardrobe"));
        Program.Run("click LocalPlayer");
        Assert.True(EngineHost.Until(() => UIGamePanelManager.Instance.IsPanelShowing<WardrobeManagerPanel>(), 5));
        EngineHost.Seconds(1f);
    }

    private static JsonNode StoredItem(ServerHost server, string itemKey) => server.Accounts.Find("tester").State["items"]?[itemKey];

    [Fact]
    public void AWornHatIsDyedAndStillWornAfterANewLogin()
    {
        ServerHost server = RoomTests.StartGame(18251, 19951);
        try
        {
            OpenWardrobe();
            Program.Run("click " + RoomTests.BarItem("HAT_Bowler"));
            Program.Run("click " + Wardrobe + "Hat");
            EngineHost.Seconds(1f);
            Program.Run("drag " + RoomTests.BarItem("DYE_RedGold") + " " + Wardrobe + "Hat 5");
            Assert.True(EngineHost.Until(RoomTests.Settled, 10));

            Assert.Equal(Red, XElementOf(StoredItem(server, "HAT_Bowler")).Attribute("clr1").Value);
            Assert.Equal(1, (int)StoredItem(server, "DYE_RedGold")["count"]);
            Assert.Contains("itemkey='HAT_Bowler'", server.Accounts.Find("tester").Avatar);

            Singleton<GameCore>.Instance.Quit();
            Program.InstallBundles(RedeemCodeTests.Root, LoginTests.InitEngine(18251));
            RoomTests.LogIn();
            VisualAvatar avatar = Object.FindObjectOfType<LocalPlayer>().avatar;
            Assert.True(EngineHost.Until(() => avatar.Ready, 10));
            Renderer hat = avatar.ReturnRenderer(VisualAvatar.AttachmentSlot.Hat);
            Assert.Equal("Hat", hat.name);
            Assert.Equal(new Color(0.933f, 0f, 0f, 1f), hat.material.GetColor("_Color2"));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// A dye is sprayed only on what is worn: held over the mask, with no mask on, it colours
    /// nothing and is not used up.
    /// </summary>
    [Fact]
    public void ADyeHeldOverAnEmptySlotIsNotUsedUp()
    {
        ServerHost server = RoomTests.StartGame(18252, 19952);
        try
        {
            OpenWardrobe();
            Program.Run("drag " + RoomTests.BarItem("DYE_RedGold") + " " + Wardrobe + "Mask 5");
            EngineHost.Seconds(3f);

            Assert.Equal(2, Item.ItemManager.Instance.GetUserItem("DYE_RedGold").Count);
            Assert.Equal(2, (int)StoredItem(server, "DYE_RedGold")["count"]);
            Assert.Null(LoginScreenTests.Text(Wardrobe + "Gauges/Mask/Result(Clone)/Text"));
        }
        finally
        {
            server.Stop();
        }
    }

    private static System.Xml.Linq.XElement XElementOf(JsonNode item) => System.Xml.Linq.XElement.Parse((string)item["details"]);
}
