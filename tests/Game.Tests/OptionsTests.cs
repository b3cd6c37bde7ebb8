/*
 * Runs one test over the options panel, first from the login page and then in game. The screen
 * size, atlas and audio volume are read straight from engine state rather than from labels alone.
 * The test ends by moving the logged-in player to the second server endpoint.
 */
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// The options, from the login page and in the game: resolution, the UI atlas picked by screen width, the sound
/// volume, and the server chooser in game.
/// </summary>
public class OptionsTests
{
    [Fact]
    public void TheOptionsSetTheScreenTheSoundAndTheServer()
    {
        // Unlike the other StartGame calls in these tests, this one passes a third port; the test
        // later uses endpoints named Local 1 and Local 2.
        ServerHost server = RoomTests.StartGame(18287, 19917, 19918);
        try
        {
            Program.BuildLoginScene();
            Assert.True(EngineHost.Until(() => Object.FindObjectsOfType<UIButton>().Any(b => b.name == "LoginButton" && b.isEnabled), 10));
            const string login = "UI Root/Camera/OptionsPanel(Clone)/";
            Program.Run("click UI Root/Camera/Pages/Login/OptionsButton");
            Assert.Equal("1024", LoginScreenTests.Text(login + "Quality/Width"));
            // Stripping "(Clone)" lets the check pass whether or not the replacement atlas is an
            // instantiated copy.
            Assert.Equal("UIAtlas_HD", Resources.Load<UIAtlas>("GUI/UIAtlas").replacement.name.Replace("(Clone)", ""));
            Program.Run("type " + login + "Resolution 1280x800");
            Program.Run("click " + login + "FullScreenButton");
            Assert.Equal(new[] { 1280, 800 }, new[] { Screen.width, Screen.height });
            Assert.True(Screen.fullScreen);
            Program.Run("click " + login + "CloseButton");

            Program.Run("type UI Root/Camera/Pages/Login/Username tester");
            Program.Run("type UI Root/Camera/Pages/Login/Password secret1");
            Program.Run("click UI Root/Camera/Pages/Login/LoginButton");
            Assert.True(EngineHost.Until(() => RoomTests.InRoom("NML_Town"), 40));
            const string sound = "SND_General_Player_Footstep_Gravel";
            Assert.True(EngineHost.Until(() => AR_AudioManager.Instance.ExistsInSoundEffectsPool(sound), 10));

            const string options = "UI(Clone)/Camera/OptionsPanel(Clone)/";
            Program.Run("click UI(Clone)/Camera/UIHUDPanel(Clone)/SettingsButton");
            // The in-game panel shows 1280, the width set on the login page, so the setting
            // outlasts the login.
            Assert.Equal("1280", LoginScreenTests.Text(options + "Quality/Width"));
            Object.FindObjectOfType<UISlider>().value = 0.25f;
            AR_AudioManager.Instance.PlayFootStepSound(ExplorableRoomLogic.instance.localPlayer.transform);
            EngineHost.Frames(2);
            // The slider is set directly, a footstep is played and two frames pass; the footstep's
            // source must then carry 0.25 to three decimals.
            Assert.Equal(0.25f, Object.FindObjectOfType<MasterAudio>().transform.Find(sound).GetComponentInChildren<AudioSource>().volume, 3);

            Program.Run("click " + options + "ChangeServerButton");
            Assert.True(EngineHost.Until(() => Object.FindObjectsOfType<UIPopupList>().Any(l => l.items.Count == 2 && l.items[1].StartsWith("Local 2")), 5));
            Program.Run("type UI(Clone)/Camera/ChangeServerPanel(Clone)/ServerList Local 2");
            Zone second = server.GetEndpoint("Local 2").GetZone("Aetherlight");
            Assert.True(EngineHost.Until(() => second.FindUser("tester")?.LastJoinedRoom?.Name == "NML_Town" && RoomTests.InRoom("NML_Town"), 40));
            Assert.Equal("Local 2", Singleton<GameCore>.Instance.CurrentGameServer.name);
            // After the switch, tester is in NML_Town on Local 2's zone and is no longer found in
            // Local 1's zone.
            Assert.Null(server.GetEndpoint("Local 1").GetZone("Aetherlight").FindUser("tester"));
        }
        finally
        {
            server.Stop();
        }
    }
}
