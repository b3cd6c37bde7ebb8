// Stands in for the game's SmartFox server: the academy's commands (learning chapters and their activities), answered
// from academy.xml and the user's stored state (Account.State "academy").
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Sfs2X.Entities.Data;

namespace GameServerStandIn
{
    /// <summary>
    /// Account.State "academy" holds "chapters" {chapterKey: true} (the chapters unlocked for the user) and "activities"
    /// {activityKey: {isComplete, details}}. A chapter is open when academy.xml marks it unlocked or the user unlocked it;
    /// an activity is open when its chapter is open and its preReq activity (if any) is complete.
    /// </summary>
    public static class AcademyCommands
    {
        /// <summary>The client's ActivityType, in its order: the type goes on the wire as that number.</summary>
        private static readonly string[] ActivityTypes = { "Workbook", "ComparisonEngine", "ActionLearning", "FictionEngine", "ThemeMachine" };

        public static void Register(CommandTable t)
        {
            t.Register("GET_UNLOCKED_RA_CHAPTERS", ForUser(GetUnlockedChapters));
            t.Register("GET_RA_CHAPTER_DATA", ForUser(GetChapterData));
            t.Register("UNLOCK_RA_CHAPTER", ForUser(UnlockChapter));
            t.Register("UPDATE_RA_USER_ACTIVITY", ForUser(UpdateUserActivity));
            t.Register("GET_NEXT_RA_ACTIVITY", ForUser(GetNextActivities));
            t.Register("GET_RA_CHAPTER_ACTIVITY_COUNT", ForUser(GetChapterActivityCount));
        }

        private class Academy
        {
            public Academy(CommandContext ctx)
            {
                Data = ctx.Host.Data.Academy;
                JsonObject state = GameCommands.Part(ctx.Account.State, "academy");
                Unlocked = GameCommands.Part(state, "chapters");
                Activities = GameCommands.Part(state, "activities");
            }

            public XElement Data { get; }
            public JsonObject Unlocked { get; }
            public JsonObject Activities { get; }

            public XElement Chapter(string key) => key == null ? null : Data.Elements("chapter").FirstOrDefault(c => (string)c.Attribute("key") == key);

            public XElement Activity(string key) => key == null ? null
                : Data.Elements("chapter").SelectMany(c => c.Elements("activity")).FirstOrDefault(a => (string)a.Attribute("key") == key);

            public bool IsOpen(XElement chapter) => (bool?)chapter.Attribute("unlocked") == true || (bool?)Unlocked[(string)chapter.Attribute("key")] == true;

            public bool IsComplete(string activityKey) => (bool?)Activities[activityKey]?["isComplete"] == true;

            public bool IsOpenActivity(XElement activity)
            {
                string preReq = (string)activity.Attribute("preReq");
                return IsOpen(activity.Parent) && (string.IsNullOrEmpty(preReq) || IsComplete(preReq));
            }
        }

        private static CommandHandler ForUser(Func<CommandContext, Academy, SFSObject> handler) =>
            ctx => ctx.Account == null ? GameCommands.NotLoggedIn() : handler(ctx, new Academy(ctx));

        /// <summary>chapters: the definition of each chapter open to the user.</summary>
        private static SFSObject GetUnlockedChapters(CommandContext ctx, Academy academy)
        {
            var chapters = new SFSArray();
            foreach (XElement chapter in academy.Data.Elements("chapter").Where(academy.IsOpen))
            {
                chapters.AddSFSObject(ChapterObject(chapter));
            }
            SFSObject res = CommandContext.Ok();
            res.PutSFSArray("chapters", chapters);
            return res;
        }

        /// <summary>key in; data out: the chapter, userChapter (isUnlocked) and userActivities, the user's state of each
        /// activity open to them (none while the chapter is locked).</summary>
        private static SFSObject GetChapterData(CommandContext ctx, Academy academy)
        {
            XElement chapter = academy.Chapter(ctx.Params.GetUtfString("key"));
            if (chapter == null)
            {
                return CommandContext.Result("UNKNOWN_CHAPTER", "There is no chapter " + ctx.Params.GetUtfString("key"));
            }
            var userChapter = new SFSObject();
            userChapter.PutBool("isUnlocked", academy.IsOpen(chapter));
            var userActivities = new SFSArray();
            foreach (XElement activity in chapter.Elements("activity").Where(academy.IsOpenActivity))
            {
                userActivities.AddSFSObject(UserActivityObject(academy, activity));
            }
            var data = new SFSObject();
            data.PutSFSObject("chapter", ChapterObject(chapter));
            data.PutSFSObject("userChapter", userChapter);
            data.PutSFSArray("userActivities", userActivities);
            SFSObject res = CommandContext.Ok();
            res.PutSFSObject("data", data);
            return res;
        }

        /// <summary>key in: the chapter is unlocked for the user (a quest's hand-in sends this).</summary>
        private static SFSObject UnlockChapter(CommandContext ctx, Academy academy)
        {
            XElement chapter = academy.Chapter(ctx.Params.GetUtfString("key"));
            if (chapter == null)
            {
                return CommandContext.Result("UNKNOWN_CHAPTER", "There is no chapter " + ctx.Params.GetUtfString("key"));
            }
            academy.Unlocked[(string)chapter.Attribute("key")] = true;
            ctx.Host.Accounts.Save();
            return CommandContext.Ok();
        }

        /// <summary>userActivity (key, isComplete, details) in: stored for an activity open to the user. An activity once
        /// complete stays complete.</summary>
        private static SFSObject UpdateUserActivity(CommandContext ctx, Academy academy)
        {
            ISFSObject userActivity = ctx.Params.GetSFSObject("userActivity");
            string key = userActivity?.GetUtfString("key");
            XElement activity = academy.Activity(key);
            if (activity == null)
            {
                return CommandContext.Result("UNKNOWN_ACTIVITY", "There is no activity " + key);
            }
            if (!academy.IsOpenActivity(activity))
            {
                return CommandContext.Result("LOCKED", "The activity " + key + " is not open to " + ctx.Account.Username);
            }
            string details = userActivity.GetUtfString("details") ?? "";
            if (details.Length > 0 && !IsXml(details))
            {
                return CommandContext.Result("REFUSED", "The details are not XML");
            }
            academy.Activities[key] = new JsonObject
            {
                ["isComplete"] = academy.IsComplete(key) || userActivity.GetBool("isComplete"),
                ["details"] = details
            };
            ctx.Host.Accounts.Save();
            return CommandContext.Ok();
        }

        /// <summary>key (the chapter) and completed (an activity) in; data out: each activity of the chapter that follows the
        /// completed one and is now open, with the user's state of it.</summary>
        private static SFSObject GetNextActivities(CommandContext ctx, Academy academy)
        {
            XElement chapter = academy.Chapter(ctx.Params.GetUtfString("key"));
            if (chapter == null)
            {
                return CommandContext.Result("UNKNOWN_CHAPTER", "There is no chapter " + ctx.Params.GetUtfString("key"));
            }
            string completed = ctx.Params.GetUtfString("completed");
            var next = new SFSArray();
            foreach (XElement activity in chapter.Elements("activity")
                .Where(a => (string)a.Attribute("preReq") == completed && academy.IsOpenActivity(a)))
            {
                var o = new SFSObject();
                o.PutSFSObject("activity", ActivityObject(activity));
                o.PutSFSObject("userActivity", UserActivityObject(academy, activity));
                next.AddSFSObject(o);
            }
            SFSObject res = CommandContext.Ok();
            res.PutSFSArray("data", next);
            return res;
        }

        /// <summary>key in; data out: the number of activities of the chapter.</summary>
        private static SFSObject GetChapterActivityCount(CommandContext ctx, Academy academy)
        {
            XElement chapter = academy.Chapter(ctx.Params.GetUtfString("key"));
            if (chapter == null)
            {
                return CommandContext.Result("UNKNOWN_CHAPTER", "There is no chapter " + ctx.Params.GetUtfString("key"));
            }
            SFSObject res = CommandContext.Ok();
            res.PutInt("data", chapter.Elements("activity").Count());
            return res;
        }

        private static SFSObject ChapterObject(XElement chapter)
        {
            var o = new SFSObject();
            o.PutUtfString("key", (string)chapter.Attribute("key"));
            o.PutUtfString("name", (string)chapter.Attribute("name") ?? "");
            var activities = new SFSArray();
            foreach (XElement activity in chapter.Elements("activity"))
            {
                activities.AddSFSObject(ActivityObject(activity));
            }
            o.PutSFSArray("activities", activities);
            return o;
        }

        /// <summary>key, index, preReq, type (the client's ActivityType number), isMain and details (the XML the client's
        /// definition of that type parses).</summary>
        private static SFSObject ActivityObject(XElement activity)
        {
            var o = new SFSObject();
            o.PutUtfString("key", (string)activity.Attribute("key"));
            o.PutInt("index", (int?)activity.Attribute("index") ?? 0);
            o.PutUtfString("preReq", (string)activity.Attribute("preReq") ?? "");
            o.PutInt("type", Array.IndexOf(ActivityTypes, (string)activity.Attribute("type")));
            o.PutBool("isMain", true);
            o.PutUtfString("details", GameData.Xml(activity.Element("details") ?? new XElement("details")));
            return o;
        }

        private static SFSObject UserActivityObject(Academy academy, XElement activity)
        {
            string key = (string)activity.Attribute("key");
            var o = new SFSObject();
            o.PutUtfString("key", key);
            o.PutBool("isComplete", academy.IsComplete(key));
            o.PutUtfString("details", (string)academy.Activities[key]?["details"] ?? "");
            return o;
        }

        private static bool IsXml(string text)
        {
            try
            {
                XElement.Parse(text);
                return true;
            }
            catch (System.Xml.XmlException)
            {
                return false;
            }
        }
    }
}
