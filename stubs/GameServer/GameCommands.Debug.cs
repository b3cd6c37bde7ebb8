// Stands in for the game's SmartFox server: the developer console's QA commands (quick save and load, reset to an
// episode, verify, level up), computed from the user's stored state. None gives a permission: a reset to a later
// episode needs the episode bought.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;

namespace GameServerStandIn
{
    /// <summary>
    /// Account.State holds here: "slots" {prefix: a copy of the rest of the state}; a reset and a load keep the slots.
    /// </summary>
    public static partial class GameCommands
    {
        private const string SlotsKey = "slots";

        private static void RegisterDebug(CommandTable t)
        {
            t.Register("DEBUG_COPY_CHARACTER", ForUser(CopyCharacter));
            t.Register("DEBUG_RESET_USER", ForUser(ResetUser));
            t.Register("DEBUG_VERIFY_MYSELF", ForUser(VerifyMyself));
            t.Register("DEBUG_LEVEL_UP", ForUser(LevelUp));
        }

        /// <summary>prefix and save: save copies the user's state into the slot, else the slot's copy becomes the state.</summary>
        private static SFSObject CopyCharacter(CommandContext ctx, State state)
        {
            string prefix = ctx.Params.GetUtfString("prefix") ?? "";
            JsonObject slots = Part(state.Root, SlotsKey);
            if (ctx.Params.GetBool("save"))
            {
                slots[prefix] = WithoutSlots(state.Root);
            }
            else if (slots[prefix] is JsonObject slot)
            {
                JsonObject loaded = (JsonObject)slot.DeepClone();
                loaded[SlotsKey] = slots.DeepClone();
                ctx.Account.State = loaded;
            }
            else
            {
                return CommandContext.Result("NO_SLOT", "Nothing is saved in slot " + prefix);
            }
            ctx.Host.Accounts.Save();
            Console.WriteLine("[GameServer] " + ctx.Account.Username + "'s state " + (ctx.Params.GetBool("save") ? "saved to" : "loaded from") + " slot " + prefix);
            return CommandContext.Ok();
        }

        private static JsonObject WithoutSlots(JsonObject root)
        {
            var copy = (JsonObject)root.DeepClone();
            copy.Remove(SlotsKey);
            return copy;
        }

        /// <summary>episode (an EpisodeCode name): the user starts it anew, with nothing of the old state but the mutes and
        /// the slots. The first episode is anyone's; a later one only an owner's.</summary>
        private static SFSObject ResetUser(CommandContext ctx, State state)
        {
            GameData data = ctx.Host.Data;
            string code = ctx.Params.GetUtfString("episode");
            int index = EpisodeIndex(data, code);
            if (index < 0)
            {
                return CommandContext.Result("UNKNOWN_EPISODE", "There is no episode " + code);
            }
            var permissions = ctx.Account.Permissions;
            int owned = permissions.Contains(AllEpisodesPermission) ? int.MaxValue
                : Episodes(data).FindLastIndex(e => permissions.Contains((string)e.Attribute("code")));
            if (index > 0 && index > owned)
            {
                return CommandContext.Result("NOT_OWNED", "Episode " + code + " is not owned");
            }
            var reset = new JsonObject { ["episode"] = new JsonObject { ["code"] = code } };
            foreach (string kept in new[] { "muted", SlotsKey })
            {
                if (state.Root[kept] != null)
                {
                    reset[kept] = state.Root[kept].DeepClone();
                }
            }
            ctx.Account.State = reset;
            ctx.Host.Accounts.Save();
            ctx.Server.SetUserVariables(ctx.User, EpisodeVariables(data, ctx.Account));
            Console.WriteLine("[GameServer] " + ctx.Account.Username + " starts episode " + code + " anew");
            return CommandContext.Ok();
        }

        /// <summary>Marks the account activated (the user variable "verified"), as its e-mail's code would.</summary>
        private static SFSObject VerifyMyself(CommandContext ctx, State state)
        {
            ctx.Account.Activated = true;
            ctx.Account.ActivationCode = null;
            ctx.Host.Accounts.Save();
            ctx.Server.SetUserVariables(ctx.User, new[] { new SFSUserVariable("verified", true) });
            Console.WriteLine("[GameServer] " + ctx.Account.Username + " is verified");
            return CommandContext.Ok();
        }

        /// <summary>levelId: the user's RP goes up to what that level takes (what the levels below it take to leave).</summary>
        private static SFSObject LevelUp(CommandContext ctx, State state)
        {
            GameData data = ctx.Host.Data;
            int levelId = ctx.Params.GetInt("levelId");
            if (!Levels(data).Any(l => (int)l.Attribute("id") == levelId))
            {
                return CommandContext.Result("UNKNOWN_LEVEL", "There is no level " + levelId);
            }
            if (levelId <= CurrentLevel(data, state))
            {
                return CommandContext.Result("LEVEL_REACHED", "The user is at level " + CurrentLevel(data, state) + " already");
            }
            int rp = Levels(data).Where(l => (int)l.Attribute("id") < levelId).Max(l => (int?)l.Attribute("rp") ?? 0);
            SetCount(data, state, RpKey, rp, ctx.Account.Membership);
            ctx.Host.Accounts.Save();
            Console.WriteLine("[GameServer] " + ctx.Account.Username + " has " + rp + " RP: level " + levelId);
            return CommandContext.Ok();
        }
    }
}
