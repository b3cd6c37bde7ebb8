/*
 * Builds a user's chapter view from a server object. It pairs the chapter definition with the
 * user's progress records and keeps only the activity records whose key names a main activity of
 * that chapter.
 */
using System.Collections.Generic;

using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Util;

namespace EvleNex
{
    /// <summary>
    /// Metadata about a user's journey through a chapter of EvleNex.
    /// </summary>
    public class ChapterData
    {
        #region Properties

        public UserChapterData UserChapter
        {
            get;
            private set;
        }

        public ChapterDefinition ChapterDefinition
        {
            get;
            private set;
        }

        public List<UserActivityData> MainUserActivities
        {
            get;
            private set;
        }

        #endregion

        #region Entry & Exit

        public ChapterData() : base()
        {
        }

        /// <summary>
        /// Returns null for a null object. The loop reads both the activities array and the parsed
        /// chapter definition, so obj needs both the userActivities and the chapter entries.
        /// </summary>
        public static ChapterData FromSFSObject(ISFSObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            ChapterData inst = new ChapterData();

            inst.UserChapter = UserChapterData.FromSFSObject(obj.GetSFSObject("userChapter"));
            inst.ChapterDefinition = ChapterDefinition.FromSFSObject(obj.GetSFSObject("chapter"));

            ISFSArray userActivitiesArray = obj.GetSFSArray("userActivities");
            List<UserActivityData> userMainActivities = new List<UserActivityData>();
            for (int i = 0, count = userActivitiesArray.Count; i < count; ++i)
            {
                ISFSObject o = userActivitiesArray.GetSFSObject(i);

                ActivityDefinition activityDefinition;
                // The definition's activity type decides which user-data subclass is built.
                // Records with unknown keys are dropped instead of failing the whole chapter.
                if (!inst.ChapterDefinition.TryGetMainActivity(o.GetUtfString("key"), out activityDefinition))
                {
                    continue;
                }

                UserActivityData userActivity = UserActivityData.FromSFSObject(o, activityDefinition.ActivityType);

                if (userActivity == null)
                {
                    continue;
                }

                userMainActivities.Add(userActivity);
            }

            // Dropped records leave no gaps, so list indices need not match positions in the
            // source array.
            inst.MainUserActivities = userMainActivities;

            return inst;
        }

        #endregion
    }
}
