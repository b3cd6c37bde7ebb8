// Stands in for the game's SmartFox server: the game zone's extension commands (items, quests, NPCs, stats, room configs,
// props) and UPDATE_USER_TRANSACTION, answered from the data files and the user's stored state (Account.State).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Sfs2X.Entities.Data;

namespace GameServerStandIn
{
    /// <summary>
    /// Account.State holds: "items" {itemKey: {count, isSeen, details}}, "quests" {questKey: {status, details}},
    /// "rooms" {roomKey: the user's room config XML (&lt;room&gt; with &lt;prop&gt; and &lt;rule&gt; nodes)} and
    /// "globals" (the quest globals XML, kept from the user variable of that name), "episode" {code, ended} (the
    /// episode the user plays, the first of the quest file before any) and "permission" (the permission codes the
    /// account has bought, as the user variable of that name holds them; nothing here grants any).
    /// </summary>
    public static partial class GameCommands
    {
        public const string GlobalsVariable = "globals";
        private const string RpKey = "CUR_RP";
        /// <summary>Longer strings go as a string array of chunks (read back by the client's GetUtfStringOrArray).</summary>
        private const int MaxStringLength = 30000;

        public static void Register(CommandTable t)
        {
            t.Register("GET_USER_ITEMS", ForUser(GetUserItems));
            t.Register("GET_USER_STATS", ForUser(GetUserStats));
            t.Register("GET_USER_QUESTS", ForUser(GetUserQuests));
            t.Register("GET_USER_QUEST_GLOBALS", ForUser(GetUserQuestGlobals));
            t.Register("GET_NPC_DEFINITIONS", ctx => Strings("NPCS", ctx.Host.Data.Npcs.Elements("npc")));
            RegisterQuests(t);
            RegisterDebug(t);
            t.Register("GET_ROOM_CONFIG", ForUser(GetRoomConfig));
            t.Register("GET_PROP_DEFINITIONS", ctx => Strings("PROPS",
                (ctx.Params.GetUtfStringArray("PROPS") ?? new string[0]).Distinct().Select(ctx.Host.Data.Prop).Where(p => p != null)));
            t.Register("UPDATE_USER_TRANSACTION", ForUser(UpdateUserTransaction));
        }

        private static SFSObject Strings(string key, IEnumerable<XElement> elements)
        {
            SFSObject res = CommandContext.Ok();
            res.PutUtfStringArray(key, elements.Select(GameData.Xml).ToArray());
            return res;
        }

        /// <summary>A part of the stored state, made when first used.</summary>
        internal static JsonObject Part(JsonObject state, string name)
        {
            if (!(state[name] is JsonObject part))
            {
                part = new JsonObject();
                state[name] = part;
            }
            return part;
        }

        /// <summary>A command that reads the logged-in user's stored state.</summary>
        private static CommandHandler ForUser(Func<CommandContext, State, SFSObject> handler) =>
            ctx => ctx.Account == null ? NotLoggedIn() : handler(ctx, new State(ctx.Account.State));

        internal class State
        {
            public State(JsonObject root) => Root = root;
            public JsonObject Root { get; }
            public JsonObject Items => Part(Root, "items");
            public JsonObject Quests => Part(Root, "quests");
            public JsonObject Rooms => Part(Root, "rooms");
            public JsonObject Episode => Part(Root, "episode");
            public int Count(string itemKey) => (int?)Items[itemKey]?["count"] ?? 0;
            /// <summary>Set when an item's count was capped at its max, so the client's own count is not the stored one.</summary>
            public bool Capped { get; set; }
        }

        internal static SFSObject NotLoggedIn() => CommandContext.Result("NOT_LOGGED_IN", "Log in to the game first");

        /// <summary>INV: &lt;inv&gt; with a &lt;useritem itemkey count isSeen memberonly&gt; (and its &lt;details&gt;) for each stored
        /// item; memberonly marks a member-only item, or a recipe whose target is one.</summary>
        private static SFSObject GetUserItems(CommandContext ctx, State state)
        {
            var inv = new XElement("inv", state.Items.Select(kv => new XElement("useritem",
                new XAttribute("itemkey", kv.Key),
                new XAttribute("count", (int)kv.Value["count"]),
                (bool?)kv.Value["isSeen"] == true ? new XAttribute("isSeen", "true") : null,
                MemberOnly(ctx.Host.Data, kv.Key) ? new XAttribute("memberonly", "true") : null,
                kv.Value["details"] == null ? null : XElement.Parse((string)kv.Value["details"]))));
            SFSObject res = CommandContext.Ok();
            res.PutUtfString("INV", GameData.Xml(inv));
            return res;
        }

        /// <summary>char_levels from the level table, each with its reward package (an empty one for a level without
        /// rewards); curr_level is the level the user's RP has reached (a level's rp is what it takes to leave it; the
        /// last level needs none).</summary>
        private static SFSObject GetUserStats(CommandContext ctx, State state)
        {
            var levels = new SFSArray();
            foreach (XElement level in Levels(ctx.Host.Data))
            {
                var data = new SFSObject();
                data.PutInt("char_level_id", (int)level.Attribute("id"));
                data.PutInt("required_rp", (int?)level.Attribute("rp") ?? 0);
                data.PutUtfString("rewards", GameData.Xml(level.Element("package") ?? new XElement("package")));
                levels.AddSFSObject(data);
            }
            SFSObject res = CommandContext.Ok();
            res.PutInt("curr_level", CurrentLevel(ctx.Host.Data, state));
            res.PutSFSArray("char_levels", levels);
            return res;
        }

        private static IEnumerable<XElement> Levels(GameData data) => data.Levels.Elements("level").OrderBy(l => (int)l.Attribute("id"));

        private static int CurrentLevel(GameData data, State state)
        {
            int rp = state.Count(RpKey);
            XElement level = Levels(data).FirstOrDefault(l => ((int?)l.Attribute("rp") ?? 0) <= 0 || rp < (int)l.Attribute("rp")) ?? Levels(data).LastOrDefault();
            return level == null ? 0 : (int)level.Attribute("id");
        }

        /// <summary>QUESTS: each quest the user has started, its definition with the user's STATUS and DETAILS.</summary>
        private static SFSObject GetUserQuests(CommandContext ctx, State state)
        {
            var quests = new SFSArray();
            foreach (var kv in state.Quests)
            {
                XElement quest = ctx.Host.Data.Quest(kv.Key);
                if (quest != null)
                {
                    SFSObject q = QuestObject(quest);
                    q.PutUtfString("STATUS", (string)kv.Value["status"]);
                    PutLong(q, "DETAILS", (string)kv.Value["details"]);
                    quests.AddSFSObject(q);
                }
            }
            SFSObject res = CommandContext.Ok();
            res.PutSFSArray("QUESTS", quests);
            return res;
        }

        /// <summary>A &lt;quest key type name subtype isActive priority&gt; with its &lt;defn&gt; and the &lt;room key unique&gt; instances it uses.</summary>
        private static SFSObject QuestObject(XElement quest)
        {
            var q = new SFSObject();
            q.PutUtfString("KEY", (string)quest.Attribute("key"));
            q.PutUtfString("TYPE", (string)quest.Attribute("type") ?? "");
            q.PutUtfString("NAME", (string)quest.Attribute("name") ?? "");
            q.PutUtfString("SUBTYPE", (string)quest.Attribute("subtype") ?? "");
            q.PutBool("isActive", (bool?)quest.Attribute("isActive") ?? true);
            q.PutBool("priority", (bool?)quest.Attribute("priority") ?? false);
            PutLong(q, "DEFINITION", quest.Element("defn") == null ? null : GameData.Xml(quest.Element("defn")));
            var rooms = new SFSArray();
            foreach (XElement room in quest.Elements("room"))
            {
                var r = new SFSObject();
                r.PutUtfString("KEY", (string)room.Attribute("key"));
                r.PutBool("ISUNIQUE", (bool?)room.Attribute("unique") ?? false);
                rooms.AddSFSObject(r);
            }
            q.PutSFSArray("ROOMS", rooms);
            return q;
        }

        /// <summary>globals: the quest globals the user last set (absent before the first).</summary>
        private static SFSObject GetUserQuestGlobals(CommandContext ctx, State state)
        {
            SFSObject res = CommandContext.Ok();
            if (state.Root[GlobalsVariable] != null)
            {
                res.PutUtfString(GlobalsVariable, (string)state.Root[GlobalsVariable]);
            }
            return res;
        }

        /// <summary>ROOM_KEY and QUESTS in; ROOM_CONFIG (the room's config), USER_CONFIG (the user's saved props and rules
        /// of the room, &lt;room/&gt; when none) and QUEST_CONFIG (&lt;quests&gt; with the &lt;room&gt; nodes of the given
        /// quests for this room) out.</summary>
        private static SFSObject GetRoomConfig(CommandContext ctx, State state)
        {
            string key = ctx.Params.GetUtfString("ROOM_KEY");
            XElement room = ctx.Host.Data.Room(key);
            if (room == null)
            {
                return CommandContext.Result("UNKNOWN_ROOM", "There is no room " + key);
            }
            var quests = new XElement("quests", (ctx.Params.GetUtfStringArray("QUESTS") ?? new string[0])
                .Select(ctx.Host.Data.Quest).Where(q => q != null)
                .SelectMany(q => q.Elements("room").Where(r => (string)r.Attribute("key") == key)));
            SFSObject res = CommandContext.Ok();
            PutLong(res, "ROOM_CONFIG", GameData.Xml(room.Element("config") ?? new XElement("config")));
            PutLong(res, "USER_CONFIG", (string)state.Rooms[key] ?? "<room/>");
            res.PutUtfString("QUEST_CONFIG", GameData.Xml(quests));
            return res;
        }

        private static void PutLong(ISFSObject o, string key, string value)
        {
            if (value == null)
            {
                return;
            }
            if (value.Length <= MaxStringLength)
            {
                o.PutUtfString(key, value);
                return;
            }
            o.PutUtfStringArray(key, Enumerable.Range(0, (value.Length + MaxStringLength - 1) / MaxStringLength)
                .Select(i => value.Substring(i * MaxStringLength, Math.Min(MaxStringLength, value.Length - i * MaxStringLength))).ToArray());
        }

        private static string GetLong(ISFSObject o, string key) =>
            o.GetData(key)?.Data is string[] chunks ? string.Concat(chunks) : o.GetUtfString(key);

        /// <summary>elements: each applied in turn to a copy of the state, kept only when none is refused; a refused element
        /// makes the answer a failure (RESULT_MESSAGE names it), and the state stays as it was. A count capped at the item's
        /// max is pushed back to the client (UPDATE_USER_ITEMS).</summary>
        private static SFSObject UpdateUserTransaction(CommandContext ctx, State current)
        {
            var state = new State((JsonObject)current.Root.DeepClone());
            ISFSArray elements = ctx.Params.GetSFSArray("elements");
            for (int i = 0; i < (elements?.Count ?? 0); i++)
            {
                ISFSObject e = elements.GetSFSObject(i);
                string refused = Apply(ctx.Host.Data, state, e, ctx.Account.Membership);
                if (refused == MembersOnly)
                {
                    return MembershipNeeded(ctx, current, e);
                }
                if (refused != null)
                {
                    Console.WriteLine("[GameServer] " + ctx.Account.Username + ": transaction refused, " + e.GetUtfString("type") + ": " + refused);
                    return CommandContext.Result("REFUSED", e.GetUtfString("type") + ": " + refused);
                }
            }
            ctx.Account.State = state.Root;
            ctx.Host.Accounts.Save();
            if (state.Capped)
            {
                // The client applied the change as it asked it; the push (INV, as GET_USER_ITEMS) gives it the stored counts.
                ctx.Server.SendExtension(ctx.User, "UPDATE_USER_ITEMS", GetUserItems(ctx, state));
            }
            return CommandContext.Ok();
        }

        /// <summary>Applies one element; the reason it is refused, or null.</summary>
        private static string Apply(GameData data, State state, ISFSObject e, bool member)
        {
            switch (e.GetUtfString("type"))
            {
                case "UPDATE_USER_ITEM":
                {
                    ISFSObject c = e.GetSFSObject("ITEM_CHANGE");
                    string refused = c == null ? "no ITEM_CHANGE" : SetCount(data, state, c.GetUtfString("ITEM_KEY"), c.GetInt("COUNT"), member);
                    if (refused != null)
                    {
                        return refused;
                    }
                    JsonObject item = (JsonObject)state.Items[c.GetUtfString("ITEM_KEY")];
                    if (c.ContainsKey("IS_SEEN"))
                    {
                        item["isSeen"] = c.GetBool("IS_SEEN");
                    }
                    if (c.ContainsKey("DETAILS"))
                    {
                        string details = c.GetUtfString("DETAILS");
                        if (!IsXml(details))
                        {
                            return "the details are not XML";
                        }
                        item["details"] = details;
                    }
                    return null;
                }
                case "ADD_USER_ITEM_PACKAGE":
                {
                    ISFSArray changes = e.GetSFSArray("ITEM_CHANGES");
                    for (int i = 0; i < (changes?.Count ?? 0); i++)
                    {
                        ISFSObject c = changes.GetSFSObject(i);
                        string itemKey = c.GetUtfString("ITEM_KEY");
                        string refused = SetCount(data, state, itemKey, state.Count(itemKey) + c.GetInt("COUNT"), member);
                        if (refused != null)
                        {
                            return refused;
                        }
                    }
                    return null;
                }
                case "UPDATE_USER_ROOM":
                {
                    ISFSObject c = e.GetSFSObject("ROOM_CHANGE");
                    string details = c == null ? null : GetLong(c, "DETAILS");
                    if (data.Room(c?.GetUtfString("ROOM_KEY")) == null)
                    {
                        return "no such room";
                    }
                    if (!IsXml(details))
                    {
                        return "the room details are not XML";
                    }
                    state.Rooms[c.GetUtfString("ROOM_KEY")] = details;
                    return null;
                }
                case "UPDATE_USER_PROP":
                {
                    ISFSObject c = e.GetSFSObject("PROP_CHANGE");
                    string roomKey = c?.GetUtfString("ROOM_KEY");
                    string propKey = c?.GetUtfString("PROP_KEY");
                    // The room's props, and those its quests' instances put in it (e.g. a quest's lost gear).
                    XElement prop = (data.Room(roomKey)?.Element("config")?.Elements("prop") ?? Enumerable.Empty<XElement>())
                        .Concat(data.Quests.Elements("quest").Elements("room").Where(r => (string)r.Attribute("key") == roomKey).Elements("prop"))
                        .FirstOrDefault(p => (string)p.Attribute("key") == propKey);
                    if (prop == null)
                    {
                        return "no prop " + propKey + " in room " + roomKey;
                    }
                    if (c.ContainsKey("ACTIVE") && !bool.TryParse(c.GetUtfString("ACTIVE"), out _))
                    {
                        return "ACTIVE is not True or False";
                    }
                    // The user's prop node replaces the room's (the client keeps only its rule), so it starts as a copy.
                    XElement user = XElement.Parse((string)state.Rooms[roomKey] ?? "<room/>");
                    XElement saved = user.Elements("prop").FirstOrDefault(p => (string)p.Attribute("key") == propKey);
                    if (saved == null)
                    {
                        saved = new XElement(prop);
                        user.Add(saved);
                    }
                    if (c.ContainsKey("STATE"))
                    {
                        saved.SetAttributeValue("state", c.GetUtfString("STATE"));
                    }
                    if (c.ContainsKey("ACTIVE"))
                    {
                        saved.SetAttributeValue("isActive", bool.Parse(c.GetUtfString("ACTIVE")) ? "true" : "false");
                    }
                    state.Rooms[roomKey] = GameData.Xml(user);
                    return null;
                }
                case "START_USER_QUEST":
                {
                    string questKey = e.GetUtfString("QUEST_KEY");
                    if (data.Quest(questKey) == null)
                    {
                        return "no quest " + questKey;
                    }
                    if ((string)state.Quests[questKey]?["status"] == "H")
                    {
                        return "quest " + questKey + " is handed in already";
                    }
                    if (!IsReached(data, state, data.Quest(questKey)))
                    {
                        return "quest " + questKey + " is in an episode the user has not reached";
                    }
                    state.Quests[questKey] = new JsonObject { ["status"] = "S" };
                    return null;
                }
                case "UPDATE_USER_QUEST":
                {
                    ISFSObject c = e.GetSFSObject("QUEST_CHANGE");
                    string questKey = c?.GetUtfString("QUEST_KEY");
                    string status = c?.GetUtfString("STATUS");
                    if (questKey == null || state.Quests[questKey] == null)
                    {
                        return "quest " + questKey + " is not started";
                    }
                    if (status != "N" && status != "S" && status != "C" && status != "H")
                    {
                        return "no quest status " + status;
                    }
                    state.Quests[questKey] = new JsonObject { ["status"] = status, ["details"] = GetLong(c, "DETAILS") };
                    return null;
                }
                case "END_USER_EPISODE":
                    return EndEpisode(data, state, e.GetUtfString("episodeCode"));
                default:
                    return "not supported by this server";
            }
        }

        private const string MembersOnly = "the item is for members";

        /// <summary>A transaction that would give a non-member a member-only item changes nothing; its answer's outcomes
        /// prompt the membership (MEMBERSHIP_NEEDED) and put back the item's stored count.</summary>
        private static SFSObject MembershipNeeded(CommandContext ctx, State current, ISFSObject element)
        {
            Console.WriteLine("[GameServer] " + ctx.Account.Username + ": transaction needs a membership, nothing changed");
            var outcomes = new SFSArray();
            var prompt = new SFSObject();
            prompt.PutUtfString("type", "MEMBERSHIP_NEEDED");
            prompt.PutUtfString("message", "Become a member to get this item.");
            outcomes.AddSFSObject(prompt);
            string itemKey = element.GetSFSObject("ITEM_CHANGE")?.GetUtfString("ITEM_KEY");
            if (itemKey != null)
            {
                var change = new SFSObject();
                change.PutUtfString("ITEM_KEY", itemKey);
                change.PutInt("COUNT", current.Count(itemKey));
                var item = new SFSObject();
                item.PutUtfString("type", "UPDATE_USER_ITEM");
                item.PutSFSObject("ITEM_CHANGE", change);
                outcomes.AddSFSObject(item);
            }
            SFSObject res = CommandContext.Ok();
            res.PutSFSArray("outcomes", outcomes);
            return res;
        }

        /// <summary>Sets an item's count: refused for an unknown item, for a member-only item without a membership and below
        /// zero; capped at the item's max.</summary>
        internal static string SetCount(GameData data, State state, string itemKey, int count, bool member = false)
        {
            XElement defn = data.Item(itemKey);
            if (defn == null)
            {
                return "no item " + itemKey;
            }
            if ((bool?)defn.Attribute("memberOnly") == true && !member)
            {
                return MembersOnly;
            }
            if (count < 0)
            {
                return "item " + itemKey + " would go below zero";
            }
            if (!(state.Items[itemKey] is JsonObject item))
            {
                item = new JsonObject();
                state.Items[itemKey] = item;
            }
            int max = (int?)defn.Attribute("max") ?? 1;
            state.Capped |= count > max;
            item["count"] = Math.Min(count, max);
            return null;
        }

        private static bool MemberOnly(GameData data, string itemKey)
        {
            XElement defn = data.Item(itemKey);
            XElement recipe = defn?.Element("details")?.Elements().FirstOrDefault(n => n.Name == "recipe" || n.Name == "craft");
            return (bool?)defn?.Attribute("memberOnly") == true || recipe != null && MemberOnly(data, (string)recipe.Attribute("target"));
        }

        private static bool IsXml(string text)
        {
            try
            {
                XElement.Parse(text ?? "");
                return true;
            }
            catch (System.Xml.XmlException)
            {
                return false;
            }
        }
    }
}
