using System.Collections.Generic;
using System.Linq;
using GameServerStandIn;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

/// <summary>
/// Chat, emotes and player safety in a room, between the game's player (tester) and a second client.
/// </summary>
public class ChatTests
{
    /// <summary>
    /// Scene paths of the HUD and the player card; child names are appended to them for
    /// Program.Run's click and type lines.
    /// </summary>
    private const string Hud = "UI(Clone)/Camera/UIHUDPanel(Clone)";
    private const string Card = "UI(Clone)/Camera/UIPlayerInfoPanel(Clone)";

    /// <summary>A second user ("second", with the chat permission or not) in NML_Town at (2, 0, 2); the public
    /// messages it hears go to heard.</summary>
    private static SmartFox SecondClient(ServerHost server, int port, bool canChat, List<string> heard)
    {
        // The second account borrows tester's avatar; only its permission list depends on canChat.
        Account tester = server.Accounts.Find("tester");
        server.Accounts.Add(new Account
        {
            Username = "second", Password = "secret2", Avatar = tester.Avatar, Activated = true, CharacterName = "Second Player",
            Permissions = canChat ? new List<string> { "CANCHT" } : new List<string>()
        });
        var other = new SmartFox();
        // Each public message this client receives is added to heard, but only once ProcessEvents
        // dispatches it.
        other.AddEventListener(SFSEvent.PUBLIC_MESSAGE, evt => heard.Add((string)evt.Params["message"]));
        other.Connect("127.0.0.1", port);
        other.Send(new LoginRequest("second", "secret2", "Aetherlight"));
        other.Send(new JoinRoomRequest("NML_Town"));
        other.Send(new SetUserVariablesRequest(new List<UserVariable>
        {
            new SFSUserVariable("x", 2.0), new SFSUserVariable("y", 0.0), new SFSUserVariable("z", 2.0), new SFSUserVariable("rot", 0.0),
            new SFSUserVariable("spawnPointSet", true), new SFSUserVariable("battling", false)
        }));
        // Waits up to 10 seconds for the game to show a RemotePlayer named second; the assertion
        // fails if it never appears.
        Assert.True(EngineHost.Until(() => Remote() != null, 10));
        return other;
    }

    private static RemotePlayer Remote()
    {
        // Null until the game has built a RemotePlayer for the user named second.
        return Object.FindObjectsOfType<RemotePlayer>().FirstOrDefault(p => p.user.Name == "second");
    }

    private static void Say(SmartFox client, string message)
    {
        var data = new SFSObject();
        data.PutUtfString("MESSAGE", message);
        // Talk goes as the CHAT_MESSAGE extension request, the path the tests below expect the
        // server to filter by permission and mute.
        client.Send(new ExtensionRequest("CHAT_MESSAGE", data));
    }

    private static bool BubbleSays(string text)
    {
        // True when any banter panel has a label whose trimmed text equals text exactly.
        return Object.FindObjectsOfType<UIBanterPanel>().Any(b => b.GetComponentsInChildren<UILabel>().Any(l => l.text.Trim() == text));
    }

    private static string EmoteOf(BasePlayer player)
    {
        // Name of the controller the avatar's current action uses, or null when no action runs;
        // the tests compare it with PlayerEmote names.
        return player.avatar.action != null ? player.avatar.action.customController.name : null;
    }

    [Fact]
    public void ChatAndEmotesReachTheOthersInTheRoom()
    {
        // 19912 is also the port SecondClient connects to.
        ServerHost server = RoomTests.StartGame(18282, 19912);
        try
        {
            RoomTests.LogIn();
            var heard = new List<string>();
            SmartFox other = SecondClient(server, 19912, true, heard);

            // The tester's line goes through the UI: open the chat panel, type, send; it should
            // appear as a local bubble and reach second as TLK:Hello there.
            Program.Run("click " + Hud + "/ChatButton");
            Program.Run("type UI(Clone)/Camera/UIChatPanel(Clone)/Input Hello there");
            Program.Run("click UI(Clone)/Camera/UIChatPanel(Clone)/SendButton");
            Assert.True(EngineHost.Until(() => BubbleSays("Hello there"), 5));
            // Brings heard up to date before it is checked.
            other.ProcessEvents();
            Assert.Contains("TLK:Hello there", heard);

            Say(other, "Hi tester");
            Assert.True(EngineHost.Until(() => BubbleSays("Hi tester"), 5));

            // The Wave emote from the HUD menu plays locally as PlayerEmoteWave and reaches second
            // as EMO:WAVE.
            Program.Run("click " + Hud + "/EmoteButton/Menu/Wave");
            Assert.True(EngineHost.Until(() => EmoteOf(ExplorableRoomLogic.instance.localPlayer) == "PlayerEmoteWave", 5));
            other.ProcessEvents();
            Assert.Contains("EMO:WAVE", heard);

            // A plain EMO: public message from second is enough for the game to play the matching
            // emote on the remote player.
            other.Send(new PublicMessageRequest("EMO:DANCE"));
            Assert.True(EngineHost.Until(() => EmoteOf(Remote()) == "PlayerEmoteDance", 5));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// Without the chat permission the chat button gives the game's no-chat message, and the server passes on
    /// nothing the user says, by CHAT_MESSAGE or as a public message; emotes still go through.
    /// </summary>
    [Fact]
    public void AUserWithoutTheChatPermissionIsNotHeard()
    {
        ServerHost server = RoomTests.StartGame(18283, 19913);
        try
        {
            // Clearing tester's permissions before login removes CANCHT, so the client starts
            // without chat.
            server.Accounts.Find("tester").Permissions.Clear();
            GameCore core = RoomTests.LogIn();
            var heard = new List<string>();
            // second keeps the chat permission; only tester's speech is under test here.
            SmartFox other = SecondClient(server, 19913, true, heard);

            Program.Run("click " + Hud + "/ChatButton");
            Assert.Equal("Your chat is disabled.", LoginScreenTests.Text("UI(Clone)/Camera/GenericNotificationPanel(Clone)/Description"));
            Assert.Empty(Object.FindObjectsOfType<UIChatPanel>());

            Say(core.SmartFox, "Hello anyway");
            // A TLK: public message sent directly, without the chat UI, checks that the server
            // drops this path too.
            core.SmartFox.Send(new PublicMessageRequest("TLK:Hello by the back door"));
            core.SmartFox.Send(new PublicMessageRequest("EMO:SHRUG"));
            // A fixed one-second wait, since nothing is expected to arrive and there is no event
            // to wait for.
            EngineHost.Seconds(1f);
            other.ProcessEvents();
            // Exactly one message, the emote: both talk attempts were dropped while the emote
            // passed.
            Assert.Equal(new[] { "EMO:SHRUG" }, heard);
            Assert.False(BubbleSays("Hello anyway"));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// The player card from a right click on another player: ignoring them drops their talk (the server keeps the
    /// mute), and a report reaches the server; a verified user's feedback is recorded too.
    /// </summary>
    [Fact]
    public void ThePlayerCardMutesAndReportsAndFeedbackIsRecorded()
    {
        ServerHost server = RoomTests.StartGame(18284, 19914);
        try
        {
            GameCore core = RoomTests.LogIn();
            var heard = new List<string>();
            SmartFox other = SecondClient(server, 19914, true, heard);

            // A right click on the remote player's object opens its card.
            Program.Run("rightclick RemotePlayer(Clone)");
            Program.Run("click " + Card + "/Buttons/MuteButton");
            Assert.Equal("IGNORE Second Player", LoginScreenTests.Text(Card + "/MuteDialog/PlayerName"));
            Program.Run("click " + Card + "/MuteDialog/ConfirmButton");
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text("UI(Clone)/Camera/Notification/Title") == "PLAYER IGNORED", 5));
            // The mute is kept both in tester's user variable mute and in the server's stored
            // state under muted, by username, not character name.
            Assert.Equal("second", core.LocalUser.GetVariable("mute").GetStringValue());
            Assert.Equal("second", (string)server.Accounts.Find("tester").State["muted"][0]);
            Assert.True(Remote().playerLabel.MuteSprite.activeSelf);
            Say(other, "Can you hear me");
            EngineHost.Seconds(1f);
            // The muted player's CHAT_MESSAGE shows no bubble.
            Assert.False(BubbleSays("Can you hear me"));

            // Waits for the card to close before the next right click, so a fresh card opens.
            Assert.True(EngineHost.Until(() => !UIGamePanelManager.Instance.IsPanelShowing<UIPlayerInfoPanel>(), 5));
            Program.Run("rightclick RemotePlayer(Clone)");
            Program.Run("click " + Card + "/Buttons/ReportButton");
            Program.Run("type " + Card + "/ReportDialog/Text Rude words in the chat");
            Program.Run("click " + Card + "/ReportDialog/SendButton");
            Assert.True(EngineHost.Until(() => server.Reports.Count == 1, 5));
            UserReport report = server.Reports[0];
            // No type is picked in the dialog, and the report arrives as Bad language.
            Assert.Equal(new[] { "tester", "second", "Bad language", "Rude words in the chat" }, new[] { report.From, report.About, report.Type, report.Message });

            const string feedback = "UI(Clone)/Camera/FeedbackPanel(Clone)";
            Program.Run("click " + Hud + "/FeedbackButton");
            Program.Run("type " + feedback + "/Description Nice");
            Program.Run("click " + feedback + "/SendButton");
            // The four-letter text is refused with the too-short notice and nothing is sent, as
            // the report count only reaches 2 after the longer text.
            Assert.Equal("Your message was too short, please try telling us more.", LoginScreenTests.Text("UI(Clone)/Camera/GenericNotificationPanel(Clone)/Description"));
            Program.Run("type " + feedback + "/Description The lamps in town are lovely at night");
            Program.Run("click " + feedback + "/SendButton");
            Assert.True(EngineHost.Until(() => server.Reports.Count == 2, 5));
            // Feedback is stored among the server's reports with Type feedback.
            Assert.Equal("feedback", server.Reports[1].Type);
            Assert.Equal("The lamps in town are lovely at night", server.Reports[1].Message);
        }
        finally
        {
            server.Stop();
        }
    }
}
