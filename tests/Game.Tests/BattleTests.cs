using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Battle;
using GameServerStandIn;
using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

/// <summary>
/// Battles with the mob of NML_Town, from the start's scene and input lines, against the server stand-in's battle
/// room extension and its data.
/// </summary>
public class BattleTests
{
    private const string Panel = "UI(Clone)/Camera/UIBattlePanel(Clone)/HealthBars/";
    private const string BarItem = "UI(Clone)/Camera/UIHUDPanel(Clone)/InventoryBar/Wheel/Cog00/InventoryCogSegment(Clone)/Link/Item";
    private const string Enemy = "mainAsset(Clone)/EnemySlots/EnemySlots_0/Combatant(Clone)";
    private const string BattleRoom = "battle:NML_Town:Bombardier01";

    private readonly List<string> steps = new List<string>();

    /// <summary>The game with tester holding the wrench (and the given aether), logged in to NML_Town.</summary>
    private static ServerHost Start(int apiPort, int port, int aether = 0)
    {
        ServerHost server = RoomTests.StartGame(apiPort, port);
        var items = new JsonObject { ["WPN_BrassWrench"] = new JsonObject { ["count"] = 1 } };
        if (aether > 0)
        {
            items["CUR_Aether"] = new JsonObject { ["count"] = aether };
        }
        server.Accounts.Find("tester").State["items"] = items;
        RoomTests.LogIn();
        return server;
    }

    /// <summary>Walks into the mob; the battle room loads and the first turn starts.</summary>
    private void EnterBattle()
    {
        Vector3 mob = ExplorableRoomLogic.instance.Mobs.Values.Single().transform.position;
        Program.Run(string.Format(System.Globalization.CultureInfo.InvariantCulture, "click mainAsset(Clone)/Ground {0},0,{1}", mob.x, mob.z));
        Assert.True(EngineHost.Until(() => BattleRoomLogic.IsCreated && BattleRoomLogic.Instance.IsReady, 30));
        BattleRoomLogic.Instance.stateChanged += s => steps.Add(s);
        Assert.True(EngineHost.Until(() => steps.Contains("TurnStart"), 10));
    }

    /// <summary>The wrench's move on the enemy, the spinner stopped in the wedge of that action; true when the
    /// battle goes on to another turn.</summary>
    private bool Move(string actionType)
    {
        steps.Clear();
        Program.Run("click " + BarItem);
        Program.Run("click " + Enemy);
        Assert.True(EngineHost.Until(() => HandIn(actionType), 10));
        EngineHost.MouseClick(Vector3.zero);
        Assert.True(EngineHost.Until(() => steps.Contains("TurnStart") || steps.Contains("ShowingWinBattleState") || steps.Contains("ShowingLoseBattleState"), 30));
        return steps.Contains("TurnStart");
    }

    /// <summary>The spinner's hand well inside the wedge of that action, so that it is still there a frame on.</summary>
    private static bool HandIn(string actionType)
    {
        HandController hand = Object.FindObjectOfType<HandController>();
        WedgeController wedge = Object.FindObjectsOfType<WedgeController>().FirstOrDefault(w => w.ActionType == actionType);
        return hand != null && wedge != null && wedge.IsInWedge(hand.CurrentAngle - 20f) && wedge.IsInWedge(hand.CurrentAngle + 20f);
    }

    private static int Health(string bar)
    {
        return int.Parse(LoginScreenTests.Text(Panel + bar + "/Health").Split('/')[0]);
    }

    private static string CrateState()
    {
        return Object.FindObjectsOfType<Prop>().Single(p => p.propKey == "PRP_Crate01").stateMachine.CurrentState.StateName;
    }

    /// <summary>
    /// Walking into the mob starts a battle with it; the wrench's hits take the enemy's health down (its special
    /// stuns the mob, which then misses its turn) and the mob hits back each round, until the enemy is down. The win panel shows the loot, which is the player's; back in the
    /// room the mob is gone and the crate it guarded is open, for good.
    /// </summary>
    [Fact]
    public void ABattleIsWonThroughMoves()
    {
        ServerHost server = Start(18291, 19891);
        try
        {
            Assert.Equal("Guarded", CrateState());
            EnterBattle();
            Assert.Equal(40, Health("HealthBar_1"));
            Assert.Equal(100, Health("HealthBar_2"));

            Assert.True(Move("S"));
            Assert.InRange(Health("HealthBar_1"), 22, 26);
            Assert.Equal(100, Health("HealthBar_2"));
            Assert.True(Move("N"));
            Assert.InRange(Health("HealthBar_1"), 10, 18);
            Assert.InRange(Health("HealthBar_2"), 80, 85);
            for (int round = 0; round < 3 && Move("N"); round++)
            {
            }
            Assert.Equal(0, Health("HealthBar_1"));
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text("UI(Clone)/Camera/UIBattleWinPanel(Clone)/Title") == "Victory!", 10));
            Assert.True(EngineHost.Until(() => Object.FindObjectsOfType<UIUserItem>().Any(i => i.UserItem != null && i.UserItem.ItemKey.StartsWith("ING_")), 10));
            JsonNode items = server.Accounts.Find("tester").State["items"];
            Assert.True((int?)items["ING_AutomatonCog"]?["count"] > 0 || (int?)items["ING_AutomatonValve"]?["count"] > 0);

            Program.Run("click UI(Clone)/Camera/UIBattleWinPanel(Clone)/CloseButton");
            Assert.True(EngineHost.Until(() => RoomTests.InRoom("NML_Town"), 30));
            Assert.Equal("Open", CrateState());
            Assert.Empty(ExplorableRoomLogic.instance.Mobs);
            Assert.False(server.GetEndpoint("Local 1").GetZone("Aetherlight").Rooms.Single(r => r.Name == "NML_Town").Variables.ContainsKey("mob1"));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// Missing every time, the player falls to the mob's hits (its charged move every third turn among them): the
    /// lose panel shows, then the player starts again from the start room, where the mob is free to fight again and
    /// its crate still guarded.
    /// </summary>
    [Fact]
    public void ABattleIsLost()
    {
        ServerHost server = Start(18292, 19892);
        try
        {
            EnterBattle();
            for (int round = 0; round < 8 && Move("M"); round++)
            {
                Assert.Equal(40, Health("HealthBar_1"));
            }
            Assert.Equal(0, Health("HealthBar_2"));
            Assert.True(EngineHost.Until(() => LoginScreenTests.Text("UI(Clone)/Camera/UIBattleLosePanel(Clone)/Title") != null, 10));

            Program.Run("click UI(Clone)/Camera/UIBattleLosePanel(Clone)/CloseButton");
            Assert.True(EngineHost.Until(() => RoomTests.InRoom("NML_Town"), 30));
            Assert.Equal(0f, Object.FindObjectOfType<LocalPlayer>().position.x, 1);
            Assert.Equal("Guarded", CrateState());
            Assert.False(ExplorableRoomLogic.instance.Mobs.Values.Single().GetComponent<Mob>().InBattle);
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// Another player starts a battle with the mob; the mob shows it is in battle (and the other's call for help), and
    /// walking into it joins that battle, with both players on the panel. A round ends only once both have moved.
    /// </summary>
    [Fact]
    public void ASecondPlayerJoinsTheBattle()
    {
        ServerHost server = RoomTests.StartGame(18293, 19893);
        try
        {
            Account tester = server.Accounts.Find("tester");
            server.Accounts.Add(new Account { Username = "second", Password = "secret2", Avatar = tester.Avatar, Activated = true });
            tester.State["items"] = new JsonObject { ["WPN_BrassWrench"] = new JsonObject { ["count"] = 1 } };
            RoomTests.LogIn();

            var other = new SmartFox();
            other.Connect("127.0.0.1", 19893);
            other.Send(new LoginRequest("second", "secret2", "Aetherlight"));
            var settings = new RoomSettings(BattleRoom) { MaxUsers = 3, MaxVariables = 20, IsGame = true, Extension = new RoomExtension("__lib__", "com.aetherlight.battle.BattleRoomExtension") };
            other.Send(new CreateRoomRequest(settings, true, null));
            other.ProcessEvents();
            var init = new SFSObject();
            init.PutUtfString("mobKey", "Bombardier01");
            init.PutUtfString("mobTypeKey", "MOB_Bombardier");
            init.PutUtfString("mobRoomKey", "NML_Town");
            other.Send(new ExtensionRequest("INIT_BATTLE_ROOM", init, other.LastJoinedRoom));

            Assert.True(EngineHost.Until(() => ExplorableRoomLogic.instance.Mobs.Values.Single().GetComponent<Mob>().InBattle, 10));
            other.Send(new ExtensionRequest("BATTLE_HELP_SIGNAL", Params("room", BattleRoom)));
            Assert.True(EngineHost.Until(() => Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom.GetVariable("mob1").GetStringValue().Contains("help=\"true\""), 10));
            EnterBattle();
            Assert.Equal(BattleRoom, Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom.Name);
            Assert.Equal(40, Health("HealthBar_1"));
            Assert.Equal(100, Health("HealthBar_2"));
            Assert.Equal(100, Health("HealthBar_3"));

            steps.Clear();
            Program.Run("click " + BarItem);
            Program.Run("click " + Enemy);
            Assert.True(EngineHost.Until(() => HandIn("M"), 10));
            EngineHost.MouseClick(Vector3.zero);
            Assert.False(EngineHost.Until(() => steps.Contains("TurnStart"), 5));

            var move = new SFSObject();
            var data = new SFSObject();
            data.PutInt("roundId", 1);
            data.PutInt("tarId", -1);
            move.PutUtfString("room", BattleRoom);
            move.PutSFSObject("data", data);
            other.Send(new ExtensionRequest("SELECT_BATTLE_MOVE", move));
            var done = new SFSObject();
            done.PutUtfString("battleState", "done");
            other.Send(new ExtensionRequest("BATTLE_SET_BATTLESTATE", done, other.LastJoinedRoom));
            Assert.True(EngineHost.Until(() => steps.Contains("TurnStart"), 10));
            Assert.True(Health("HealthBar_2") < 100 || Health("HealthBar_3") < 100);
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// Aether drawn from the meter and let go over the hurt player heals them, at 1.25 health an aether, and the
    /// aether is spent.
    /// </summary>
    [Fact]
    public void AetherHealsThePlayer()
    {
        ServerHost server = Start(18294, 19894, aether: 20);
        try
        {
            Singleton<GameCore>.Instance.AddMechanic(GameMechanic.Aether);
            EnterBattle();
            Move("M");
            int hurt = Health("HealthBar_2");
            Assert.True(hurt < 100);

            GameObject meter = Object.FindObjectOfType<UIAetherMeter>().gameObject;
            EngineHost.MouseButton(0, true);
            UICamera.Notify(meter, "OnPress", true);
            EngineHost.Seconds(1f);
            UICamera.hoveredObject = GameObject.Find("mainAsset(Clone)/PlayerSlots/PlayerSlots_0/Combatant(Clone)");
            EngineHost.MouseButton(0, false);
            Assert.True(EngineHost.Until(() => Health("HealthBar_2") > hurt, 10));

            int spent = 20 - (int)server.Accounts.Find("tester").State["items"]["CUR_Aether"]["count"];
            Assert.InRange(spent, 1, 20);
            Assert.Equal(System.Math.Min(100, hurt + (int)System.Math.Round(spent * 1.25)), Health("HealthBar_2"));
        }
        finally
        {
            server.Stop();
        }
    }

    /// <summary>
    /// The battle extension's rules, asked by a client of its own: a battle only with a mob of the room and once; a
    /// move only in its round, once, with a weapon held and on an enemy; loot only after a win, one draw a star.
    /// </summary>
    [Fact]
    public void TheServerRefusesWhatTheRulesForbid()
    {
        EngineHost.Init(RedeemCodeTests.Root, System.IO.Directory.CreateTempSubdirectory().FullName);
        ServerHost server = RedeemCodeTests.StartServer(18295, 19895);
        try
        {
            var sf = new SmartFox();
            var answers = new List<ISFSObject>();
            sf.AddEventListener(Sfs2X.Core.SFSEvent.EXTENSION_RESPONSE, e => answers.Add((ISFSObject)e.Params["params"]));
            System.Func<string, ISFSObject, string> ask = (cmd, o) =>
            {
                sf.Send(new ExtensionRequest(cmd, o, cmd == "INIT_BATTLE_ROOM" ? sf.LastJoinedRoom : null));
                sf.ProcessEvents();
                return answers.Last().GetUtfString("RESULT_CODE");
            };
            System.Func<string, string, ISFSObject> init = (mob, type) => Params("mobKey", mob, "mobTypeKey", type, "mobRoomKey", "NML_Town");
            System.Func<int, int, string, ISFSObject> move = (round, target, weapon) => Params("room", BattleRoom, "data",
                Params("roundId", round, "tarId", target, "moveKey", "WrenchWhack", "actionType", "N", "weaponKey", weapon));
            System.Func<int, ISFSObject> loot = count => Params("key", "LT_Bombardier", "count", count);

            sf.Connect("127.0.0.1", 19895);
            sf.Send(new LoginRequest("tester", "secret1", "Aetherlight"));
            Assert.Equal("NO_LOOT", ask("GET_LOOT_TABLE_REWARDS", loot(3)));
            sf.Send(new CreateRoomRequest(new RoomSettings(BattleRoom) { MaxVariables = 20, Extension = new RoomExtension("__lib__", "") }, true, null));
            sf.ProcessEvents();
            Assert.Equal("UNKNOWN_MOB", ask("INIT_BATTLE_ROOM", init("Bombardier01", "MOB_Nobody")));
            Assert.Equal("UNKNOWN_MOB", ask("INIT_BATTLE_ROOM", init("Nobody01", "MOB_Bombardier")));
            Assert.Equal("OK", ask("INIT_BATTLE_ROOM", init("Bombardier01", "MOB_Bombardier")));
            Assert.Equal("ALREADY_STARTED", ask("INIT_BATTLE_ROOM", init("Bombardier01", "MOB_Bombardier")));

            Assert.Equal("NO_SUCH_MOVE", ask("SELECT_BATTLE_MOVE", move(1, 1, "WPN_BrassWrench")));
            server.Accounts.Find("tester").State["items"] = new JsonObject { ["WPN_BrassWrench"] = new JsonObject { ["count"] = 1 } };
            Assert.Equal("WRONG_ROUND", ask("SELECT_BATTLE_MOVE", move(2, 1, "WPN_BrassWrench")));
            Assert.Equal("BAD_TARGET", ask("SELECT_BATTLE_MOVE", move(1, 2, "WPN_BrassWrench")));
            Assert.Equal("OK", ask("SELECT_BATTLE_MOVE", move(1, 1, "WPN_BrassWrench")));
            Assert.Equal("MOVED", ask("SELECT_BATTLE_MOVE", move(1, 1, "WPN_BrassWrench")));

            Assert.Equal("OK", ask("DEBUG_AUTO_WIN_BATTLE", Params("room", BattleRoom)));
            Assert.Equal("BATTLE_OVER", ask("SELECT_BATTLE_MOVE", move(1, 1, "WPN_BrassWrench")));
            Assert.Equal("OK", ask("GET_LOOT_TABLE_REWARDS", loot(5)));
            int drawn = answers.Last().GetIntArray("REWARDSQUANTITY").Sum();
            Assert.InRange(drawn, 3, 6);
            Assert.Equal("NO_LOOT", ask("GET_LOOT_TABLE_REWARDS", loot(1)));
        }
        finally
        {
            server.Stop();
        }
    }

    private static ISFSObject Params(params object[] pairs)
    {
        var o = new SFSObject();
        for (int i = 0; i < pairs.Length; i += 2)
        {
            switch (pairs[i + 1])
            {
                case int n: o.PutInt((string)pairs[i], n); break;
                case string t: o.PutUtfString((string)pairs[i], t); break;
                case ISFSObject c: o.PutSFSObject((string)pairs[i], c); break;
            }
        }
        return o;
    }
}
