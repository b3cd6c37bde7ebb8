// Stands in for the game's SmartFox server: the quest and episode commands, answered from quests.xml and the user's
// stored state (which quests are started and handed in, the episode, the items and the level).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace GameServerStandIn
{
    public static partial class GameCommands
    {
        private const string AllEpisodesPermission = "LIFEPASS";

        /// <summary>The user variables only the server sets: a client's change to them is ignored.</summary>
        public static readonly string[] ServerVariables = { "permission", "episode", "nextEpisode" };

        private static void RegisterQuests(CommandTable t)
        {
            t.Register("GET_QUEST", ForUser((ctx, state) => QuestAnswer(ctx.Host.Data.Quest(ctx.Params.GetUtfString("KEY")))));
            t.Register("GET_NEXT_MAIN_QUEST", ForUser((ctx, state) => QuestAnswer(NextMainQuest(ctx.Host.Data, state), false)));
            t.Register("GET_NEXT_SIDE_QUEST", ForUser((ctx, state) =>
                QuestAnswer(SideQuests(ctx.Host.Data, state, "Character").FirstOrDefault(), false)));
            t.Register("GET_NEXT_CHARACTER_QUEST", ForUser(GetNextCharacterQuest));
            t.Register("GET_JOB_BOARD_SIDE_QUESTS", ForUser(GetBoardQuests));
            t.Register("GET_MISSION_SIDE_QUESTS", ForUser(GetBoardQuests));
            t.Register("DEBUG_GET_ALL_SIDE_QUESTS", ctx => Quests("SIDEQUESTS", ctx.Host.Data.Quests.Elements("quest").Where(q => Type(q) == "SIDE")));
            t.Register("START_NEXT_EPISODE", ForUser(StartNextEpisode));
        }

        /// <summary>QUEST: the quest's definition; none when there is no quest (an unknown key is an error).</summary>
        private static SFSObject QuestAnswer(XElement quest, bool required = true)
        {
            if (quest == null && required)
            {
                return CommandContext.Result("UNKNOWN_QUEST", "There is no such quest");
            }
            SFSObject res = CommandContext.Ok();
            if (quest != null)
            {
                res.PutSFSObject("QUEST", QuestObject(quest));
            }
            return res;
        }

        private static SFSObject Quests(string key, IEnumerable<XElement> quests)
        {
            var list = new SFSArray();
            foreach (XElement q in quests)
            {
                list.AddSFSObject(QuestObject(q));
            }
            SFSObject res = CommandContext.Ok();
            res.PutSFSArray(key, list);
            return res;
        }

        private static string Type(XElement quest) => ((string)quest.Attribute("type") ?? "").ToUpperInvariant();

        private static bool IsActive(XElement quest) => (bool?)quest.Attribute("isActive") != false;

        /// <summary>The first active MAIN quest of the user's episode, in file order, that the user has not started.</summary>
        private static XElement NextMainQuest(GameData data, State state)
        {
            string episode = CurrentEpisode(data, state);
            return data.Quests.Elements("quest").FirstOrDefault(q => Type(q) == "MAIN" && IsActive(q)
                && (string)q.Attribute("episode") == episode && state.Quests[(string)q.Attribute("key")] == null);
        }

        /// <summary>The side quests of a subtype the user may take: active, never started, of an episode the user has
        /// reached, with every prerequisite of the definition met.</summary>
        private static IEnumerable<XElement> SideQuests(GameData data, State state, string subtype) =>
            data.Quests.Elements("quest").Where(q => Type(q) == "SIDE" && IsActive(q)
                && string.Equals((string)q.Attribute("subtype") ?? "Mission", subtype, StringComparison.OrdinalIgnoreCase)
                && state.Quests[(string)q.Attribute("key")] == null && IsReached(data, state, q)
                && (q.Element("defn")?.Elements("prereq") ?? Enumerable.Empty<XElement>()).All(p => IsMet(data, state, p)));

        /// <summary>A quest of no episode, or of the user's episode or an earlier one.</summary>
        private static bool IsReached(GameData data, State state, XElement quest) =>
            quest.Attribute("episode") == null || EpisodeIndex(data, (string)quest.Attribute("episode")) <= EpisodeIndex(data, CurrentEpisode(data, state));

        /// <summary>A &lt;prereq type=".."&gt; of a definition: a quest completed, an item count or a level reached.</summary>
        private static bool IsMet(GameData data, State state, XElement prereq)
        {
            switch ((string)prereq.Attribute("type"))
            {
                case "QuestSystem.QuestPrerequisite":
                    string status = (string)state.Quests[(string)prereq.Attribute("prerequisiteQuestId") ?? ""]?["status"];
                    return status == "C" || status == "H";
                case "QuestSystem.ItemPrerequisite":
                    return state.Count((string)prereq.Attribute("prerequisiteItemId")) >= ((int?)prereq.Attribute("quantity") ?? 0);
                case "QuestSystem.LevelPrerequisite":
                    return CurrentLevel(data, state) >= ((int?)prereq.Attribute("prerequisiteCharLevelId") ?? 0);
                default:
                    return false;
            }
        }

        /// <summary>GIVER in and out; QUEST: the first character quest that this NPC gives and the user may take.</summary>
        private static SFSObject GetNextCharacterQuest(CommandContext ctx, State state)
        {
            string giver = ctx.Params.GetUtfString("GIVER");
            SFSObject res = QuestAnswer(SideQuests(ctx.Host.Data, state, "Character")
                .FirstOrDefault(q => (string)q.Element("defn")?.Attribute("giver") == giver), false);
            res.PutUtfString("GIVER", giver ?? "");
            return res;
        }

        /// <summary>NumberToGet, Location and IgnoreQuests in; MISSIONS (at most NumberToGet of the missions the user may
        /// take whose board is at Location and that are not ignored) and REMAINING (how many more there are) out.</summary>
        private static SFSObject GetBoardQuests(CommandContext ctx, State state)
        {
            int location = ctx.Params.ContainsKey("Location") ? ctx.Params.GetInt("Location") : 0;
            var ignore = new HashSet<string>(ctx.Params.GetUtfStringArray("IgnoreQuests") ?? new string[0]);
            List<XElement> missions = SideQuests(ctx.Host.Data, state, "Mission")
                .Where(q => ((int?)q.Element("defn")?.Attribute("showOnJobBoard") ?? 0) == location && !ignore.Contains((string)q.Attribute("key")))
                .ToList();
            int count = Math.Max(0, ctx.Params.ContainsKey("NumberToGet") ? ctx.Params.GetInt("NumberToGet") : 0);
            SFSObject res = Quests("MISSIONS", missions.Take(count));
            res.PutInt("REMAINING", Math.Max(0, missions.Count - count));
            return res;
        }

        // ---- episodes ----

        private static List<XElement> Episodes(GameData data) => data.Quests.Elements("episode").ToList();

        private static int EpisodeIndex(GameData data, string code) => Episodes(data).FindIndex(e => (string)e.Attribute("code") == code);

        private static string CurrentEpisode(GameData data, State state) =>
            (string)state.Episode["code"] ?? (string)Episodes(data).FirstOrDefault()?.Attribute("code");

        private static XElement NextEpisode(GameData data, State state) =>
            Episodes(data).ElementAtOrDefault(EpisodeIndex(data, CurrentEpisode(data, state)) + 1);

        /// <summary>Whether the account's permissions hold the episode: its code, a later episode's code, or every episode.</summary>
        private static bool Owns(GameData data, Account account, string code)
        {
            string permission = string.Join(",", account.Permissions);
            List<XElement> episodes = Episodes(data);
            int highest = permission.Contains(AllEpisodesPermission) ? episodes.Count - 1
                : episodes.FindLastIndex(e => permission.Contains((string)e.Attribute("code")));
            return EpisodeIndex(data, code) >= 0 && EpisodeIndex(data, code) <= highest;
        }

        /// <summary>The episode is over for the user once it is ended or its main quests have all been started (the last
        /// one is its end).</summary>
        private static bool IsEpisodeDone(GameData data, State state) =>
            (bool?)state.Episode["ended"] == true || NextMainQuest(data, state) == null;

        /// <summary>END_USER_EPISODE: ends the user's own episode (START_NEXT_EPISODE may then move on).</summary>
        private static string EndEpisode(GameData data, State state, string code)
        {
            if (code != CurrentEpisode(data, state))
            {
                return "the user is not in episode " + code;
            }
            state.Episode["code"] = code;
            state.Episode["ended"] = true;
            return null;
        }

        /// <summary>Moves the user on to the next episode: it must be active, the current one done, and the next one owned.</summary>
        private static SFSObject StartNextEpisode(CommandContext ctx, State state)
        {
            GameData data = ctx.Host.Data;
            XElement next = NextEpisode(data, state);
            if (next == null || (bool?)next.Attribute("active") != true)
            {
                return CommandContext.Result("NO_EPISODE", "There is no next episode to play");
            }
            if (!IsEpisodeDone(data, state))
            {
                return CommandContext.Result("EPISODE_NOT_DONE", "Episode " + CurrentEpisode(data, state) + " is not finished");
            }
            if (!Owns(data, ctx.Account, (string)next.Attribute("code")))
            {
                return CommandContext.Result("NOT_OWNED", "Episode " + (string)next.Attribute("code") + " is not owned");
            }
            state.Root["episode"] = new JsonObject { ["code"] = (string)next.Attribute("code") };
            ctx.Host.Accounts.Save();
            ctx.Server.SetUserVariables(ctx.User, EpisodeVariables(data, ctx.Account));
            return CommandContext.Ok();
        }

        /// <summary>The user variables "episode" and "nextEpisode" (name, episode_code, char_level_id, is_active), as the
        /// server sets them at each game zone login and when the episode changes.</summary>
        public static List<UserVariable> EpisodeVariables(GameData data, Account account)
        {
            var state = new State(account.State);
            var vars = new List<UserVariable>();
            XElement current = Episodes(data).ElementAtOrDefault(EpisodeIndex(data, CurrentEpisode(data, state)));
            foreach (var (name, e) in new[] { ("episode", current), ("nextEpisode", NextEpisode(data, state)) })
            {
                if (e != null)
                {
                    var o = new SFSObject();
                    o.PutUtfString("name", (string)e.Attribute("name") ?? "");
                    o.PutUtfString("episode_code", (string)e.Attribute("code"));
                    o.PutInt("char_level_id", (int?)e.Attribute("charLevel") ?? 0);
                    o.PutBool("is_active", (bool?)e.Attribute("active") == true);
                    vars.Add(new SFSUserVariable(name, o));
                }
            }
            return vars;
        }
    }
}
