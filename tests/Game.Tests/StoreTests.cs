/*
 * Tests the membership store and the episode paywall inside a logged-in room. Every purchase path
 * the UI offers must be refused, and the state changes only when the server's test hooks accept a
 * payment or grant a permission. Text reads a label under the Ui root and returns null while it is
 * absent, so several waits compare against null or use ?? "". Pay fills and submits the payment
 * panel. Paywall opens the episode panel as seen on a chosen platform, and Notice waits for a
 * popup title and dismisses it.
 */
using System.Linq;
using System.Xml.Linq;
using GameServerStandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// The membership store and the episode paywall. No card is charged and no purchase can be verified here, so every
/// way in stays locked; only the test's own call (the server's test hooks) pays or grants.
/// </summary>
public class StoreTests
{
    /// <summary>
    /// Each panel path below hangs under this root.
    /// </summary>
    private const string Ui = "UI(Clone)/Camera/";

    private static string Text(string path)
    {
        return LoginScreenTests.Text(Ui + path);
    }

    private static void Pay(string month)
    {
        // The four card-number boxes each get a four-digit group.
        foreach (string field in new[] { "CardNumber1", "CardNumber2", "CardNumber3", "CardNumber4" })
        {
            Program.Run("type " + Ui + "PaymentPanel(Clone)/" + field + " 4242");
        }
        // The caller chooses the month; the test submits 12 first, then 11.
        Program.Run("type " + Ui + "PaymentPanel(Clone)/ExpirationMonth " + month);
        Program.Run("type " + Ui + "PaymentPanel(Clone)/ExpirationYear 30");
        Program.Run("type " + Ui + "PaymentPanel(Clone)/Cvc 123");
        Program.Run("click " + Ui + "PaymentPanel(Clone)/SubmitButton");
    }

    /// <summary>
    /// A member-only item prompts the membership (MEMBERSHIP_NEEDED) and is not given; the store lists the server's
    /// memberships; the payment is refused until the test's own call accepts it, which sets the membership.
    /// </summary>
    [Fact]
    public void AMembershipIsPaidOnlyThroughTheTestsOwnCall()
    {
        ServerHost server = RoomTests.StartGame(18285, 19915);
        try
        {
            // Added to the server's item data before login, so the client sees HAT_Top as
            // member-only.
            server.Data.Items.Add(XElement.Parse("<item key='HAT_Top' cat='Clothes' memberOnly='true'><name>Top Hat</name></item>"));
            GameCore core = RoomTests.LogIn();
            Program.Run("cmd GiveItem(\"HAT_Top\",1)");
            Assert.True(EngineHost.Until(() => Text("GetMembershipPanel(Clone)/Description") == "Become a member to get this item.", 10));
            Assert.Equal(0, Item.ItemManager.Instance.GetUserItem("HAT_Top").Count);
            // The local player is hidden while the membership panel is open; it is shown again
            // once the membership is paid.
            Assert.True(EngineHost.Until(() => !ExplorableRoomLogic.instance.localPlayer.gameObject.activeSelf, 5));

            Program.Run("click " + Ui + "GetMembershipPanel(Clone)/StoreButton");
            Assert.True(EngineHost.Until(() => Text("StorePanel(Clone)/Grid/StoreMembership(Clone)/Price") == "$5.99", 5));
            // The store shows three membership offers from the server.
            Assert.Equal(3, Object.FindObjectsOfType<StoreMembership>().Length);
            Program.Run("click " + Ui + "StorePanel(Clone)/Grid/StoreMembership(Clone)/BuyButton");
            // Submitting empty fields is checked at once with no wait, so the card-number error
            // appears before any server call.
            Program.Run("click " + Ui + "PaymentPanel(Clone)/SubmitButton");
            Assert.Equal("Missing card number", Text("PaymentPanel(Clone)/ErrorFeedback"));
            Pay("12");
            // An ordinary payment is refused; neither the user variable nor the account state
            // gains a membership.
            Assert.True(EngineHost.Until(() => Text("PaymentPanel(Clone)/ErrorFeedback") == "Payment refused: no card was charged.", 5));
            Assert.False(core.LocalUser.GetVariable("membership").GetBoolValue());
            Assert.Null(server.Accounts.Find("tester").State["membership"]);

            // Accepts only the next payment for tester, so the submission right after it goes
            // through.
            server.AcceptNextPayment("tester");
            Pay("11");
            // The transaction id starts with TX- and the username; ?? "" covers the time before
            // the feedback panel exists.
            Assert.True(EngineHost.Until(() => (Text("PaymentFeedbackPanel(Clone)/TransactionId") ?? "").StartsWith("TX-tester-"), 5));
            Assert.True(core.LocalUser.GetVariable("membership").GetBoolValue());
            Assert.True(EngineHost.Until(() => ExplorableRoomLogic.instance.localPlayer.gameObject.activeSelf, 5));
            Assert.Null(Text("GetMembershipPanel(Clone)/Description"));

            Program.Run("cmd GiveItem(\"HAT_Top\",1)");
            // The (int?) cast yields null while the item is missing, so the wait keeps polling
            // until the server records a count of 1.
            Assert.True(EngineHost.Until(() => (int?)server.Accounts.Find("tester").State["items"]["HAT_Top"]?["count"] == 1, 10));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// The platform is set before the panel is shown; Windows shows the WebPage buttons, while
    /// Android and iPhone show GamePage.
    /// </summary>
    private static void Paywall(RuntimePlatform platform)
    {
        EngineHost.Platform = platform;
        Program.Run("cmd ShowPaywallPanel()");
        // Two frames let the panel build before its buttons are clicked.
        EngineHost.Frames(2);
    }

    private static void Notice(string title)
    {
        Assert.True(EngineHost.Until(() => Text("GenericNotificationPanel(Clone)/Title") == title, 5));
        Program.Run("click " + Ui + "GenericNotificationPanel(Clone)/Button");
        // Two frames let the popup close before the next click.
        EngineHost.Frames(2);
    }

    /// <summary>
    /// Every way to the next episode: the web store's fake buy, the console's permission commands, a gift code, the
    /// app stores' packs and their restore. None gives a bought permission; the test's own grant does.
    /// </summary>
    [Fact]
    public void ThePaywallStaysLockedThroughEachWayIn()
    {
        ServerHost server = RoomTests.StartGame(18286, 19916);
        try
        {
            RoomTests.LogIn();
            PermissionManager permissions = Singleton<PermissionManager>.Instance;
            // Waits for permissions to load so later checks compare against the server's real
            // list.
            Assert.True(EngineHost.Until(() => permissions.Ready, 5));
            const string page = "UIEpisodePaywallPanel(Clone)/";

            Paywall(RuntimePlatform.WindowsPlayer);
            Program.Run("click " + Ui + page + "WebPage/WebStoreButton");
            Assert.Equal("FAKE BUY", Text("GenericConfirmationPanel(Clone)/Title"));
            Program.Run("click " + Ui + "GenericConfirmationPanel(Clone)/Confirm");
            // Five console permission commands, each expected to leave the permissions unchanged.
            foreach (string command in new[] { "GivePermission(\"EP01_A\")", "UnlockEpisode(\"EP02_A\")", "UnlockAllEpisodes()", "Quickstarter_UnlockEpisode(\"EP04\")", "GivePermission(\"USMDTL\")" })
            {
                Program.Run("cmd " + command);
            }
            // One second lets any change from the fake buy or the commands reach the server before
            // the final checks.
            EngineHost.Seconds(1f);

            Paywall(RuntimePlatform.WindowsPlayer);
            // A gift code typed into the paywall's redeem box is refused with UHOH.
            Program.Run("type " + Ui + page + "Redeem/Code FREE-EPISODE");
            Program.Run("click " + Ui + page + "Redeem/RedeemButton");
            Notice("UHOH");
            Program.Run("click " + Ui + page + "CloseButton");
            EngineHost.Frames(2);

            Paywall(RuntimePlatform.Android);
            Program.Run("click " + Ui + page + "GamePage/SingleButton");
            Notice("UHOH");
            Program.Run("click " + Ui + page + "GamePage/DualButton");
            Notice("UHOH");
            Program.Run("click " + Ui + page + "CloseButton");
            EngineHost.Frames(2);

            Paywall(RuntimePlatform.IPhonePlayer);
            Program.Run("click " + Ui + page + "GamePage/SingleButton");
            Notice("UHOH");
            // Restoring purchases on iPhone answers SORRY instead of UHOH.
            Program.Run("click " + Ui + page + "RestorePurchases/Button");
            Notice("SORRY");

            // After every attempt the account still holds only CANCHT, on the server and on the
            // client.
            Assert.Equal(new[] { "CANCHT" }, server.Accounts.Find("tester").Permissions);
            Assert.Equal("CANCHT", permissions.CurrentPermissions);
            Assert.False(permissions.HasEpisode(EpisodeCode.EP00));

            // The server-side grant reaches the client; EP01_B stays locked, so a grant applies to
            // the one code given.
            server.GrantPermission("tester", "EP01_A");
            Assert.True(EngineHost.Until(() => permissions.HasEpisode(EpisodeCode.EP01_A), 5));
            Assert.False(permissions.HasEpisode(EpisodeCode.EP01_B));
        }
        finally
        {
            server.Stop();
        }
    }
}
