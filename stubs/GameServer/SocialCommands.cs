// Stands in for the game's SmartFox server: what the game zone tells a user at login (permissions, verification,
// membership, mutes, episode), chat and player safety (CHAT_MESSAGE, MUTE_USER, REPORT_USER, SAVE_USER_REPORT), and the
// store (GET_STORE_MEMBERSHIPS, PAYMENT, GIVE_USER_PERMISSION). Licence checks stay in force: no card is charged, so a
// payment is unpaid, and no permission is given on the client's word; only a test's own call (ServerHost) says otherwise.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace GameServerStandIn
{
    /// <summary>A player report (REPORT_USER, About the reported user) or feedback (SAVE_USER_REPORT, About null).</summary>
    public class UserReport
    {
        public string From { get; set; }
        public string About { get; set; }
        public string Type { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Account.State holds here: "muted" [user names]; a paid membership is Account.Membership.
    /// </summary>
    public static class SocialCommands
    {
        public const string ChatPermission = "CANCHT";
        /// <summary>Permissions that only a purchase gives: the episodes and the life pass.</summary>
        public static bool IsBought(string code) => code != null && (code.StartsWith("EP", StringComparison.Ordinal) || code == "LIFEPASS");

        public static void Register(CommandTable t)
        {
            t.Register("CHAT_MESSAGE", Chat);
            t.Register("MUTE_USER", Mute);
            t.Register("REPORT_USER", ctx => Report(ctx, ctx.Params.GetUtfString("USERNAME"), ctx.Params.GetUtfString("MESSAGE")));
            t.Register("SAVE_USER_REPORT", ctx => Report(ctx, null, ctx.Params.GetUtfString("DESCRIPTION")));
            t.Register("GET_STORE_MEMBERSHIPS", StoreMemberships);
            t.Register("PAYMENT", Payment);
            t.Register("GIVE_USER_PERMISSION", GivePermission);
        }

        /// <summary>The user variables the game zone gives a user as it logs in.</summary>
        public static List<UserVariable> LoginVariables(ServerHost host, Account account)
        {
            var vars = new List<UserVariable>
            {
                new SFSUserVariable("permission", string.Join(",", account.Permissions)),
                new SFSUserVariable("verified", account.Activated),
                new SFSUserVariable("membership", account.Membership),
                new SFSUserVariable("mute", string.Join(",", Muted(account))),
                new SFSUserVariable("charName", account.CharacterName ?? "")
            };
            vars.AddRange(GameCommands.EpisodeVariables(host.Data, account));
            return vars;
        }

        /// <summary>A message a user sends to the room: emotes from anyone, anything else only with the chat permission.</summary>
        public static bool MayPublish(ServerUser user, string message) =>
            (message ?? "").StartsWith("EMO:", StringComparison.Ordinal) || user.Account == null || user.Account.Permissions.Contains(ChatPermission);

        private static List<string> Muted(Account account) =>
            (account.State["muted"] as JsonArray)?.Select(n => (string)n).ToList() ?? new List<string>();

        /// <summary>MESSAGE, said in the user's room as "TLK:message" to everyone there.</summary>
        private static SFSObject Chat(CommandContext ctx)
        {
            if (ctx.Account == null)
            {
                return GameCommands.NotLoggedIn();
            }
            string message = (ctx.Params.GetUtfString("MESSAGE") ?? "").Trim();
            ServerRoom room = ctx.Room ?? ctx.User.LastJoinedRoom;
            if (!ctx.Account.Permissions.Contains(ChatPermission))
            {
                Console.WriteLine("[GameServer] " + ctx.Account.Username + " may not chat; message dropped");
                return CommandContext.Result("NO_CHAT", "This account may not chat");
            }
            if (message.Length == 0 || room == null)
            {
                return CommandContext.Result("NOT_SENT", message.Length == 0 ? "The message is empty" : "Not in a room");
            }
            ctx.Server.PublicMessage(ctx.User, room, "TLK:" + message);
            return CommandContext.Ok();
        }

        /// <summary>USERNAME muted (CONTROL true) or unmuted (false): kept with the account, and the user's variable "mute"
        /// lists the muted names, by which the client drops their talk.</summary>
        private static SFSObject Mute(CommandContext ctx)
        {
            if (ctx.Account == null)
            {
                return GameCommands.NotLoggedIn();
            }
            Account other = ctx.Host.Accounts.Find(ctx.Params.GetUtfString("USERNAME"));
            if (other == null || other == ctx.Account)
            {
                return CommandContext.Result("UNKNOWN_USER", "There is no such other user");
            }
            List<string> muted = Muted(ctx.Account).Where(n => n != other.Username).ToList();
            if (ctx.Params.GetBool("CONTROL"))
            {
                muted.Add(other.Username);
            }
            ctx.Account.State["muted"] = new JsonArray(muted.Select(n => (JsonNode)n).ToArray());
            ctx.Host.Accounts.Save();
            ctx.Server.SetUserVariables(ctx.User, new[] { new SFSUserVariable("mute", string.Join(",", muted)) });
            return CommandContext.Ok();
        }

        /// <summary>Recorded with who sent it (ServerHost.Reports); a report names a user that exists.</summary>
        private static SFSObject Report(CommandContext ctx, string about, string message)
        {
            if (ctx.Account == null)
            {
                return GameCommands.NotLoggedIn();
            }
            if (ctx.Command == "REPORT_USER" && ctx.Host.Accounts.Find(about) == null)
            {
                return CommandContext.Result("UNKNOWN_USER", "There is no such user");
            }
            var report = new UserReport { From = ctx.Account.Username, About = about, Type = ctx.Params.GetUtfString("TYPE"), Message = message };
            lock (ctx.Host.Reports)
            {
                ctx.Host.Reports.Add(report);
            }
            Console.WriteLine("[GameServer] " + (about == null ? "Feedback" : "Report about " + about) + " from " + report.From + " (" + report.Type + "): " + message);
            return CommandContext.Ok();
        }

        /// <summary>storeMemberships: name, cost and store_membership_id of each membership of the store file.</summary>
        private static SFSObject StoreMemberships(CommandContext ctx)
        {
            var list = new SFSArray();
            foreach (XElement m in ctx.Host.Data.Store.Elements("membership"))
            {
                var o = new SFSObject();
                o.PutUtfString("name", (string)m.Attribute("name"));
                o.PutInt("cost", (int)m.Attribute("cost"));
                o.PutInt("store_membership_id", (int)m.Attribute("id"));
                list.AddSFSObject(o);
            }
            SFSObject res = CommandContext.Ok();
            res.PutSFSArray("storeMemberships", list);
            return res;
        }

        /// <summary>membershipId and the card: no card is charged here, so the answer is unpaid, unless a test's own call
        /// accepted this user's next payment; then the membership is kept and the user variable "membership" is set.</summary>
        private static SFSObject Payment(CommandContext ctx)
        {
            if (ctx.Account == null)
            {
                return GameCommands.NotLoggedIn();
            }
            int id = ctx.Params.GetInt("membershipId");
            XElement membership = ctx.Host.Data.Store.Elements("membership").FirstOrDefault(m => (int)m.Attribute("id") == id);
            if (membership == null)
            {
                return CommandContext.Result("UNKNOWN_MEMBERSHIP", "There is no such membership");
            }
            if (!ctx.Host.TakeAcceptedPayment(ctx.Account.Username))
            {
                Console.WriteLine("[GameServer] Payment by " + ctx.Account.Username + " for " + (string)membership.Attribute("name") + " refused: no card is charged here");
                return CommandContext.Result("UNPAID", "Payment refused: no card was charged.");
            }
            ctx.Account.Membership = true;
            ctx.Host.Accounts.Save();
            ctx.Server.SetUserVariables(ctx.User, new[] { new SFSUserVariable("membership", true) });
            SFSObject res = CommandContext.Ok();
            res.PutUtfString("transactionId", "TX-" + ctx.Account.Username + "-" + DateTime.UtcNow.Ticks);
            return res;
        }

        /// <summary>codes: refused, every one. A bought permission (episode, life pass) needs a purchase this server can
        /// verify, and there is none; the others are not the client's to give itself.</summary>
        private static SFSObject GivePermission(CommandContext ctx)
        {
            if (ctx.Account == null)
            {
                return GameCommands.NotLoggedIn();
            }
            string[] codes = ctx.Params.GetUtfStringArray("codes") ?? new string[0];
            string reason = codes.Any(IsBought) ? "no purchase of " + string.Join(", ", codes.Where(IsBought)) + " can be verified" : "permissions are not given on request";
            Console.WriteLine("[GameServer] GIVE_USER_PERMISSION " + string.Join(", ", codes) + " for " + ctx.Account.Username + " refused: " + reason);
            return CommandContext.Result("REFUSED", "Permission refused: " + reason);
        }

        /// <summary>Gives the account a permission and tells the user, where logged in (a test hook).</summary>
        internal static void Grant(ServerHost host, Account account, string code)
        {
            if (!account.Permissions.Contains(code))
            {
                account.Permissions.Add(code);
            }
            host.Accounts.Save();
            host.SetOnlineUserVariable(account.Username, new SFSUserVariable("permission", string.Join(",", account.Permissions)));
        }
    }
}
