// Stands in for the game's SmartFox server: the battle room extension (RoomExtension id "__lib__", the class
// com.aetherlight.battle.BattleRoomExtension) and the zone's battle commands, computed from battles.xml, the weapons'
// behaviours in items.xml and the players' stored state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace GameServerStandIn
{
    /// <summary>
    /// A battle lives in its room: the room variables "roundState" (roundId, winState 0 pending / 1 won / 2 lost,
    /// roundEndTime, roundWindow, mobSpinner), "npcs" (each enemy's state), "&lt;name&gt;_status" (each player's
    /// state) and "rewards", "lootTableKey", "difficulty", "stars"; each player's user variable "combatantId". A round
    /// ends when every player in the room has sent a move (SELECT_BATTLE_MOVE) and played it out
    /// (BATTLE_SET_BATTLESTATE "done"): the enemies then take their turn, status effects count down, and the next
    /// round starts, unless one side is down. A combatant's move is a record of hits (damage by target) and status
    /// effects, with the visuals the client plays.
    /// </summary>
    public static class BattleCommands
    {
        public const string ExtensionId = "__lib__";
        private const int Pending = 0, Won = 1, Lost = 2;
        private const double AetherToHealth = 1.25;
        private const float MaxStarScore = 160f;

        public static void Register(CommandTable t)
        {
            t.Register(ExtensionId, "INIT_BATTLE_ROOM", InitBattleRoom);
            t.Register(ExtensionId, "BATTLE_PING", ctx => Joined(ctx, b => null));
            t.Register(ExtensionId, "BATTLE_SET_BATTLESTATE", ctx => Joined(ctx, b => SetBattleState(ctx, b)));
            t.Register(ExtensionId, "BATTLE_SET_CLIENTSTATE", ctx => null);
            t.Register(ExtensionId, "BATTLE_START_TIMER", ctx => Joined(ctx, b => StartTimer(b)));
            t.Register("SELECT_BATTLE_MOVE", ctx => InBattle(ctx, SelectMove));
            t.Register("BATTLE_AETHER_HEAL", ctx => InBattle(ctx, AetherHeal));
            t.Register("BATTLE_HELP_SIGNAL", ctx => InBattle(ctx, HelpSignal));
            t.Register("DEBUG_AUTO_WIN_BATTLE", ctx => InBattle(ctx, (c, b, me) => b.WinState != Pending ? Over() : End(b, Won)));
            t.Register("GET_LOOT_TABLE_REWARDS", GetLootTableRewards);
        }

        private class Effect
        {
            public string Type;
            public int Left;
            public int Source;
        }

        private class Combatant
        {
            public int Id;
            public string Name;
            public ServerUser User;
            public XElement Npc;
            public int Hp, MaxHp, Charge, TotalCharge;
            public string Weapon;
            public SFSObject Move;
            public bool Moved, Done;
            public List<Effect> Effects = new List<Effect>();
            public List<Effect> Expired = new List<Effect>();
            public bool IsPlayer => User != null;
            public bool Alive => Hp > 0;
            public bool Has(string effect) => Effects.Any(e => e.Type == effect);
        }

        private class Battle
        {
            public ServerHost Host;
            public GameEndpoint Server;
            public ServerRoom Room;
            public XElement MobType;
            public string MobKey, MobRoomKey;
            public List<Combatant> Npcs = new List<Combatant>();
            public List<Combatant> Players = new List<Combatant>();
            public int Round = 1, WinState = Pending, NextId = 1, Window;
            public DateTime RoundEnd;
            /// <summary>The players still in the room: only they hold up a round.</summary>
            public IEnumerable<Combatant> Present => Players.Where(p => Room.Users.Contains(p.User));
            public Combatant Player(ServerUser u) => Players.FirstOrDefault(p => p.User == u);
            public Combatant Find(int id) => Npcs.Concat(Players).FirstOrDefault(c => c.Id == id);
            public List<Combatant> Side(Combatant c) => c.IsPlayer ? Players : Npcs;
            public List<Combatant> OtherSide(Combatant c) => c.IsPlayer ? Npcs : Players;
        }

        private static SFSObject Refuse(string code, string message) => CommandContext.Result(code, message);
        private static SFSObject Over() => Refuse("BATTLE_OVER", "The battle is over");

        #region Commands

        /// <summary>mobKey, mobTypeKey, mobRoomKey: the mob must be in that room, of that type and not in a battle
        /// already; the battle's combatants are its type's NPCs and the sender.</summary>
        private static SFSObject InitBattleRoom(CommandContext ctx)
        {
            if (ctx.Account == null || ctx.Room == null || !ctx.Room.Users.Contains(ctx.User))
            {
                return Refuse("NOT_IN_ROOM", "Join the battle room first");
            }
            if (ctx.Room.ExtensionState != null)
            {
                return Refuse("ALREADY_STARTED", "The battle has started already");
            }
            string mobKey = ctx.Params.GetUtfString("mobKey"), roomKey = ctx.Params.GetUtfString("mobRoomKey");
            XElement mob = MobVariable(ctx.User.Zone, roomKey, mobKey, out _);
            XElement type = ctx.Host.Data.MobType(ctx.Params.GetUtfString("mobTypeKey"));
            if (mob == null || type == null || (string)mob.Attribute("typeKey") != (string)type.Attribute("key"))
            {
                return Refuse("UNKNOWN_MOB", "There is no mob " + mobKey + " of that type in " + roomKey);
            }
            if ((bool?)mob.Attribute("inBattle") == true)
            {
                return Refuse("IN_BATTLE", "The mob " + mobKey + " is in a battle already");
            }

            XElement battles = ctx.Host.Data.Battles;
            var b = new Battle
            {
                Host = ctx.Host, Server = ctx.Server, Room = ctx.Room, MobType = type, MobKey = mobKey, MobRoomKey = roomKey,
                Window = (int?)battles.Attribute("roundSeconds") ?? 30
            };
            b.RoundEnd = DateTime.UtcNow.AddSeconds(b.Window);
            foreach (XElement npc in type.Elements("npc"))
            {
                int hp = (int)npc.Attribute("hp");
                int charge = npc.Element("behaviour").Elements("m").Max(m => (int?)m.Attribute("cha") ?? 0);
                b.Npcs.Add(new Combatant { Id = b.NextId++, Name = (string)npc.Attribute("name"), Npc = npc, Hp = hp, MaxHp = hp, TotalCharge = charge });
            }
            ctx.Room.ExtensionState = b;
            ctx.Room.UserLeft = u => Left(b, u);
            AddPlayer(b, ctx.User);

            var package = new XElement(type.Element("package") ?? new XElement("package"));
            Update(b, b.Players, true, false, new SFSRoomVariable("rewards", GameData.Xml(package)),
                new SFSRoomVariable("lootTableKey", (string)type.Attribute("lootTable") ?? ""),
                new SFSRoomVariable("difficulty", (int?)type.Attribute("diff") ?? 0));
            SetMob(b, m => m.SetAttributeValue("inBattle", "true"));
            return CommandContext.Ok();
        }

        /// <summary>A command of a battle's room: a user who joined the battle after it started becomes a combatant at
        /// their first message (the joining client pings at once).</summary>
        private static SFSObject Joined(CommandContext ctx, Func<Battle, SFSObject> handler)
        {
            if (!(ctx.Room?.ExtensionState is Battle b) || !ctx.Room.Users.Contains(ctx.User))
            {
                return null;
            }
            if (b.Player(ctx.User) == null && b.WinState == Pending && ctx.Account != null)
            {
                AddPlayer(b, ctx.User);
                Update(b, new[] { b.Player(ctx.User) }, false, false);
            }
            return handler(b);
        }

        /// <summary>battleState "done": the sender has played out their move of this round.</summary>
        private static SFSObject SetBattleState(CommandContext ctx, Battle b)
        {
            Combatant me = b.Player(ctx.User);
            if (me != null && me.Moved && ctx.Params.GetUtfString("battleState") == "done")
            {
                me.Done = true;
                TryEndRound(b);
            }
            return null;
        }

        /// <summary>The round's clock starts again from now.</summary>
        private static SFSObject StartTimer(Battle b)
        {
            b.RoundEnd = DateTime.UtcNow.AddSeconds(b.Window);
            Update(b, new Combatant[0], false, false);
            return CommandContext.Ok();
        }

        /// <summary>A zone command that names its battle room ("room"); the sender must be one of its players.</summary>
        private static SFSObject InBattle(CommandContext ctx, Func<CommandContext, Battle, Combatant, SFSObject> handler)
        {
            ServerRoom room = ctx.Room ?? ctx.User.Zone.Rooms.FirstOrDefault(r => r.Name == ctx.Params.GetUtfString("room"));
            Combatant me = (room?.ExtensionState as Battle)?.Player(ctx.User);
            return me == null || !room.Users.Contains(ctx.User) ? Refuse("NOT_IN_BATTLE", "Not in that battle") : handler(ctx, (Battle)room.ExtensionState, me);
        }

        /// <summary>data: roundId, tarId, moveKey, weaponKey and actionType, the wedge the spinner stopped on (N, S or
        /// M). No target (-1) is no move; a stunned or fallen player's move is none either.</summary>
        private static SFSObject SelectMove(CommandContext ctx, Battle b, Combatant me)
        {
            ISFSObject data = ctx.Params.GetSFSObject("data");
            if (b.WinState != Pending)
            {
                return Over();
            }
            if (data == null || data.GetInt("roundId") != b.Round)
            {
                return Refuse("WRONG_ROUND", "This is round " + b.Round);
            }
            if (me.Moved)
            {
                return Refuse("MOVED", "You have moved this round");
            }

            me.Move = null;
            Combatant target = b.Find(data.GetInt("tarId"));
            if (data.GetInt("tarId") != -1 && me.Alive && !me.Has("Stunned"))
            {
                string weaponKey = data.GetUtfString("weaponKey");
                XElement move = Weapon(ctx, weaponKey)?.Elements("m").FirstOrDefault(m => (string)m.Attribute("key") == data.GetUtfString("moveKey"));
                XElement action = move?.Elements("a").FirstOrDefault(a => (string)a.Attribute("typ") == data.GetUtfString("actionType"));
                if (action == null)
                {
                    return Refuse("NO_SUCH_MOVE", "You have no weapon " + weaponKey + " with that move and action");
                }
                if (target == null || !target.Alive || target.IsPlayer)
                {
                    return Refuse("BAD_TARGET", "Choose an enemy still standing");
                }
                me.Weapon = weaponKey;
                me.Move = Act(b, me, target, action);
            }
            me.Moved = true;

            var changed = new List<Combatant> { me };
            if (b.Npcs.All(n => !n.Alive))
            {
                return End(b, Won);
            }
            Update(b, changed, true, true);
            TryEndRound(b);
            SFSObject res = CommandContext.Ok();
            res.PutSFSObject("pcs", Status(me, true));
            return res;
        }

        /// <summary>data: tarId, a player, and aether, what the heal uses; the health comes back 1.25 to an aether, up to
        /// the target's full health, and the aether comes off the sender's.</summary>
        private static SFSObject AetherHeal(CommandContext ctx, Battle b, Combatant me)
        {
            ISFSObject data = ctx.Params.GetSFSObject("data");
            Combatant target = data == null ? null : b.Find(data.GetInt("tarId"));
            int aether = data?.GetInt("aether") ?? 0;
            var state = new GameCommands.State(ctx.Account.State);
            if (b.WinState != Pending)
            {
                return Over();
            }
            if (target == null || !target.IsPlayer || !target.Alive)
            {
                return Refuse("BAD_TARGET", "Aether heals a player still standing");
            }
            if (aether <= 0 || state.Count("CUR_Aether") < aether)
            {
                return Refuse("NO_AETHER", "You have not got " + aether + " aether");
            }
            GameCommands.SetCount(ctx.Host.Data, state, "CUR_Aether", state.Count("CUR_Aether") - aether);
            ctx.Host.Accounts.Save();
            target.Hp = Math.Min(target.MaxHp, target.Hp + (int)Math.Round(aether * AetherToHealth));
            Update(b, new[] { target }, false, false);
            return CommandContext.Ok();
        }

        /// <summary>The mob in the room shows the call for help, and the other players in the battle hear it.</summary>
        private static SFSObject HelpSignal(CommandContext ctx, Battle b, Combatant me)
        {
            SetMob(b, m => m.SetAttributeValue("help", "true"));
            var msg = new SFSObject();
            msg.PutInt("senderId", ctx.User.Id);
            var help = new SFSObject();
            help.PutUtfString("cmd", "help");
            msg.PutSFSObject("message", help);
            foreach (ServerUser u in b.Room.Users.Where(u => u != ctx.User))
            {
                u.Connection.Send(Sfs2X.Core.SFSEvent.OBJECT_MESSAGE, msg);
            }
            return CommandContext.Ok();
        }

        /// <summary>key (a loot table), count: the sender draws up to as many items as the stars of the wins they have
        /// not drawn for yet; the items are theirs at once. REWARDS and REWARDSQUANTITY name them.</summary>
        private static SFSObject GetLootTableRewards(CommandContext ctx)
        {
            string key = ctx.Params.GetUtfString("key");
            XElement table = ctx.Host.Data.LootTable(key);
            if (ctx.Account == null || table == null)
            {
                return Refuse("UNKNOWN_LOOT", "There is no loot table " + key);
            }
            JsonObject claims = Claims(ctx.Account);
            int count = Math.Min(ctx.Params.GetInt("count"), (int?)claims[key] ?? 0);
            if (count <= 0)
            {
                return Refuse("NO_LOOT", "No win to draw loot from " + key + " for");
            }
            claims[key] = (int)claims[key] - count;

            var state = new GameCommands.State(ctx.Account.State);
            var won = new List<XElement>();
            List<XElement> items = table.Elements("item").ToList();
            for (int i = 0; i < count; i++)
            {
                int roll = Random.Shared.Next(items.Sum(it => (int?)it.Attribute("weight") ?? 1));
                XElement item = items.First(it => (roll -= (int?)it.Attribute("weight") ?? 1) < 0);
                won.Add(item);
                string itemKey = (string)item.Attribute("key");
                GameCommands.SetCount(ctx.Host.Data, state, itemKey, state.Count(itemKey) + ((int?)item.Attribute("amount") ?? 1));
            }
            ctx.Host.Accounts.Save();

            var grouped = won.GroupBy(it => (string)it.Attribute("key")).ToList();
            SFSObject res = CommandContext.Ok();
            res.PutUtfStringArray("REWARDS", grouped.Select(g => g.Key).ToArray());
            res.PutIntArray("REWARDSQUANTITY", grouped.Select(g => g.Sum(it => (int?)it.Attribute("amount") ?? 1)).ToArray());
            res.PutUtfStringArray("OTHERITEMS", new string[0]);
            res.PutIntArray("OTHERITEMSQUANTITY", new int[0]);
            return res;
        }

        #endregion

        #region Rules

        private static void AddPlayer(Battle b, ServerUser user)
        {
            int hp = (int?)b.Host.Data.Battles.Attribute("playerHp") ?? 100;
            var me = new Combatant { Id = b.NextId++, Name = user.Name, User = user, Hp = hp, MaxHp = hp };
            b.Players.Add(me);
            b.Server.SetUserVariables(user, new UserVariable[] { new SFSUserVariable("combatantId", me.Id) });
        }

        /// <summary>The behaviour of a weapon the account holds.</summary>
        private static XElement Weapon(CommandContext ctx, string key)
        {
            bool held = new GameCommands.State(ctx.Account.State).Count(key ?? "") > 0;
            return held ? ctx.Host.Data.Item(key)?.Element("details")?.Element("behaviour") : null;
        }

        /// <summary>Plays an action of actor on target: its hits (each hit of its count on every combatant it aims
        /// at) and its status effects, into a move record.</summary>
        private static SFSObject Act(Battle b, Combatant actor, Combatant target, XElement action)
        {
            XElement info = action.Element("info");
            var hits = new SFSArray();
            XElement thds = info?.Element("thds");
            for (int n = 0; thds != null && n < ((int?)thds.Attribute("cnt") ?? 1); n++)
            {
                XElement thd = thds.Element("thd");
                string[] dam = ((string)thd.Attribute("dam") ?? "0:0:Normal").Split(':');
                var recs = new SFSArray();
                foreach ((Combatant c, bool primary) in Targets(b, actor, target, (string)thd.Attribute("tar")))
                {
                    double amount = Random.Shared.Next(int.Parse(dam[0]), int.Parse(dam[1]) + 1) * (primary ? 1 : (double?)thd.Attribute("mul") ?? 1);
                    int damage = c.Alive ? (int)Math.Round(amount) : 0;
                    c.Hp = Math.Clamp(c.Hp - damage, 0, c.MaxHp);
                    var rec = new SFSObject();
                    rec.PutInt("id", c.Id);
                    rec.PutUtfString("dam", damage.ToString(CultureInfo.InvariantCulture));
                    rec.PutUtfString("type", dam.Length > 2 ? dam[2] : "Normal");
                    recs.AddSFSObject(rec);
                }
                var hit = new SFSObject();
                hit.PutInt("hit", n);
                hit.PutSFSArray("recs", recs);
                hits.AddSFSObject(hit);
            }

            var sefs = new SFSArray();
            foreach (XElement tsef in info?.Element("sefs")?.Elements("tsef") ?? Enumerable.Empty<XElement>())
            {
                XElement sed = tsef.Element("sed");
                string type = (string)sed.Attribute("key");
                int rounds = int.Parse(((string)sed.Attribute("par") ?? "dur=1").Split(',').First(p => p.StartsWith("dur=")).Substring(4), CultureInfo.InvariantCulture);
                var recs = new SFSArray();
                foreach ((Combatant c, bool _) in Targets(b, actor, target, (string)tsef.Attribute("tar")).Where(t => t.Item1.Alive))
                {
                    c.Effects.RemoveAll(e => e.Type == type);
                    var effect = new Effect { Type = type, Left = rounds, Source = actor.Id };
                    c.Effects.Add(effect);
                    var rec = new SFSObject();
                    rec.PutInt("id", c.Id);
                    rec.PutSFSObject("sef", EffectObject(effect));
                    recs.AddSFSObject(rec);
                }
                var collection = new SFSObject();
                collection.PutUtfString("key", type);
                collection.PutSFSArray("recs", recs);
                sefs.AddSFSObject(collection);
            }

            var id = new SFSObject();
            id.PutInt("src", actor.Id);
            id.PutInt("tar", target.Id);
            id.PutInt("rnd", b.Round);
            var move = new SFSObject();
            move.PutSFSObject("id", id);
            move.PutSFSArray("hits", hits);
            move.PutSFSArray("sefs", sefs);
            if (action.Element("visuals") != null)
            {
                move.PutUtfString("vis", GameData.Xml(action.Element("visuals")));
            }
            return move;
        }

        /// <summary>Whom a "Party:Member" target names: the other side or the actor's own (Self), its primary member
        /// (the chosen target, or the actor itself) and the secondary ones (the rest of that side still standing).</summary>
        private static IEnumerable<(Combatant, bool)> Targets(Battle b, Combatant actor, Combatant target, string tar)
        {
            string[] parts = (tar ?? "Other:Primary").Split(':');
            bool self = parts[0] == "Self", all = parts.Length > 1 && parts[1] == "All";
            Combatant primary = self ? actor : target;
            if (all || parts.Length < 2 || parts[1] == "Primary")
            {
                yield return (primary, true);
            }
            if (all || (parts.Length > 1 && parts[1] == "Secondary"))
            {
                foreach (Combatant c in (self ? b.Side(actor) : b.OtherSide(actor)).Where(c => c != primary && c.Alive))
                {
                    yield return (c, false);
                }
            }
        }

        /// <summary>Ends the round once every player still in the room has moved and played it out: the enemies act
        /// (a stunned one does not), then status effects count down.</summary>
        private static void TryEndRound(Battle b)
        {
            if (b.WinState != Pending || b.Present.Any(p => !p.Moved || !p.Done))
            {
                return;
            }
            foreach (Combatant npc in b.Npcs.Where(n => n.Alive))
            {
                npc.Move = null;
                List<Combatant> standing = b.Players.Where(p => p.Alive).ToList();
                if (npc.Has("Stunned") || standing.Count == 0)
                {
                    continue;
                }
                List<XElement> moves = npc.Npc.Element("behaviour").Elements("m").OrderBy(m => (int?)m.Attribute("cha") ?? 0).ToList();
                XElement move = moves.LastOrDefault(m => ((int?)m.Attribute("cha") ?? 0) <= npc.Charge + 1);
                npc.Charge = move == null || move == moves[0] ? Math.Min(npc.Charge + 1, npc.TotalCharge - 1) : 0;
                if (move == null)
                {
                    continue;
                }
                List<XElement> actions = move.Elements("a").ToList();
                int roll = Random.Shared.Next(actions.Sum(a => (int?)a.Attribute("rat") ?? 1));
                XElement action = actions.First(a => (roll -= (int?)a.Attribute("rat") ?? 1) < 0);
                npc.Move = Act(b, npc, standing[Random.Shared.Next(standing.Count)], action);
            }

            foreach (Combatant c in b.Npcs.Concat(b.Players))
            {
                c.Expired = c.Effects.Where(e => --e.Left <= 0).ToList();
                c.Effects.RemoveAll(c.Expired.Contains);
            }
            if (b.Players.All(p => !p.Alive))
            {
                End(b, Lost);
                return;
            }
            b.Round++;
            b.RoundEnd = DateTime.UtcNow.AddSeconds(b.Window);
            foreach (Combatant p in b.Players)
            {
                p.Moved = p.Done = false;
                p.Move = null;
            }
            Update(b, b.Players, true, false);
        }

        /// <summary>The battle is won or lost. A win takes the mob out of its room and gives each player a draw from
        /// the loot table for each star; a loss leaves the mob free to fight again.</summary>
        private static SFSObject End(Battle b, int winState)
        {
            b.WinState = winState;
            var stars = new SFSArray();
            if (winState == Won)
            {
                float baseScore = MaxStarScore - ((int?)b.MobType.Attribute("diff") ?? 0);
                string table = (string)b.MobType.Attribute("lootTable");
                foreach (Combatant n in b.Npcs)
                {
                    n.Hp = 0;
                }
                foreach (Combatant p in b.Players)
                {
                    float rating = baseScore * p.Hp / p.MaxHp;
                    var entry = new SFSObject();
                    entry.PutInt("id", p.Id);
                    entry.PutFloat("rating", rating);
                    stars.AddSFSObject(entry);
                    if (table != null && p.User.Account != null)
                    {
                        JsonObject claims = Claims(p.User.Account);
                        claims[table] = ((int?)claims[table] ?? 0) + (rating > 0.9f * baseScore ? 3 : rating > 0.6f * baseScore ? 2 : 1);
                    }
                }
                b.Host.Accounts.Save();
            }
            Update(b, b.Players, true, winState == Won, new SFSRoomVariable("stars", stars));
            SetMob(b, Free, winState == Won);
            return CommandContext.Ok();
        }

        /// <summary>A player leaving holds up the round no more; when the last one leaves an unfinished battle, the mob
        /// is free again.</summary>
        private static void Left(Battle b, ServerUser user)
        {
            if (b.WinState == Pending && b.Room.Users.Count == 0)
            {
                SetMob(b, Free);
            }
            else
            {
                TryEndRound(b);
            }
        }

        #endregion

        #region State in variables

        /// <summary>Sets the battle's room variables: the states of the given players (each player's own, with the move
        /// of this round when moves is set: that tells the clients to play it), the enemies' states (with their moves)
        /// when npcs is set, then the round state.</summary>
        private static void Update(Battle b, IEnumerable<Combatant> players, bool npcs, bool moves, params UserVariable[] more)
        {
            var vars = players.Select(p => (UserVariable)new SFSRoomVariable(p.Name + "_status", Status(p, moves))).ToList();
            if (npcs)
            {
                var arr = new SFSArray();
                foreach (Combatant n in b.Npcs)
                {
                    SFSObject o = State(n);
                    o.PutUtfString("npcKey", (string)n.Npc.Attribute("key"));
                    o.PutUtfString("name", n.Name);
                    o.PutBool("isAlly", false);
                    o.PutUtfString("behaviour", GameData.Xml(n.Npc.Element("behaviour")));
                    o.PutInt("curCha", n.Charge);
                    o.PutInt("totCha", n.TotalCharge);
                    arr.AddSFSObject(o);
                }
                vars.Add(new SFSRoomVariable("npcs", arr));
            }
            vars.AddRange(more);
            var round = new SFSObject();
            round.PutInt("roundId", b.Round);
            round.PutInt("winState", b.WinState);
            round.PutUtfString("roundEndTime", b.RoundEnd.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            round.PutInt("roundWindow", b.Window);
            round.PutFloat("mobSpinner", (float?)b.MobType.Attribute("spinner") ?? 1f);
            vars.Add(new SFSRoomVariable("roundState", round));
            b.Server.SetRoomVariables(null, b.Room, vars);
        }

        private static SFSObject Status(Combatant p, bool withMove)
        {
            SFSObject o = State(p, withMove);
            o.PutUtfString("curWpn", p.Weapon ?? "");
            return o;
        }

        private static SFSObject State(Combatant c, bool withMove = true)
        {
            var o = new SFSObject();
            o.PutInt("id", c.Id);
            o.PutInt("curHp", c.Hp);
            o.PutInt("maxHp", c.MaxHp);
            o.PutSFSArray("actSefs", Effects(c.Effects));
            o.PutSFSArray("expSefs", Effects(c.Expired));
            if (withMove && c.Move != null)
            {
                o.PutSFSObject("move", c.Move);
            }
            return o;
        }

        private static SFSArray Effects(IEnumerable<Effect> effects)
        {
            var arr = new SFSArray();
            foreach (Effect e in effects)
            {
                arr.AddSFSObject(EffectObject(e));
            }
            return arr;
        }

        private static SFSObject EffectObject(Effect e)
        {
            var o = new SFSObject();
            o.PutUtfString("def", GameData.Xml(new XElement("sed", new XAttribute("key", e.Type), new XAttribute("nam", e.Type))));
            o.PutInt("src", e.Source);
            o.PutInt("left", e.Left);
            return o;
        }

        /// <summary>The mob variable of a room whose mob has that key (its name in varName).</summary>
        private static XElement MobVariable(Zone zone, string roomKey, string mobKey, out string varName)
        {
            varName = null;
            ServerRoom room = zone.Rooms.FirstOrDefault(r => r.Name == roomKey);
            foreach (UserVariable v in room?.Variables.Values.Where(v => v.Name.StartsWith("mob")) ?? Enumerable.Empty<UserVariable>())
            {
                XElement mob = XElement.Parse(v.GetStringValue());
                if ((string)mob.Attribute("key") == mobKey)
                {
                    varName = v.Name;
                    return mob;
                }
            }
            return null;
        }

        /// <summary>The mob out of battle, no longer calling for help.</summary>
        private static void Free(XElement mob)
        {
            mob.SetAttributeValue("inBattle", "false");
            mob.SetAttributeValue("help", null);
        }

        /// <summary>Changes the battle's mob in its room (the room's users see it change), or takes it out.</summary>
        private static void SetMob(Battle b, Action<XElement> change, bool remove = false)
        {
            XElement mob = MobVariable(b.Room.Zone, b.MobRoomKey, b.MobKey, out string varName);
            if (mob == null)
            {
                return;
            }
            change(mob);
            ServerRoom room = b.Room.Zone.Rooms.First(r => r.Name == b.MobRoomKey);
            b.Server.SetRoomVariables(null, room, new UserVariable[] { new SFSRoomVariable(varName, remove ? null : GameData.Xml(mob)) });
        }

        /// <summary>The stored count, for each loot table, of the items the account's wins may still draw.</summary>
        private static JsonObject Claims(Account account)
        {
            if (!(account.State["battleLoot"] is JsonObject claims))
            {
                claims = new JsonObject();
                account.State["battleLoot"] = claims;
            }
            return claims;
        }

        #endregion
    }
}
