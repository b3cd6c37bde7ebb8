/*
 * Holds a chapter's key, display name and main activities, indexed by activity key, and converts
 * them to and from server objects. Both construction paths pass activities through
 * AddMainActivity, so the map never holds a null entry or two activities with the same key. It
 * also builds and recognises a chapter's journal bundle key, which pairs the chapter key with the
 * JRNL subtype.
 */
using System;
using System.Collections.Generic;

using Sfs2X;
using Sfs2X.Entities.Data;
using Sfs2X.Util;

using Bundles;

namespace EvleNex
{
    /// <summary>
    /// Metadata about a chapter of EvleNex, as it would be delineated by the
    /// design team and content creators.
    /// </summary>
    public class ChapterDefinition
    {
        private const string KeyFieldName = "key";
        private const string DisplayableNameFieldName = "name";
        private const string MainActivitiesFieldName = "activities";

        private const string JournalBundleKeySubtype = "JRNL";

        #region Properties

        /// <summary>
        /// Keyed by ActivityDefinition.Key. Dictionary promises no order, so MainActivities and the
        /// serialised array need not follow insertion order.
        /// </summary>
        private Dictionary<string, ActivityDefinition> mainActivities;

        public string Key { get; private set; }

        public string DisplayableName { get; private set; }

        public IEnumerable<ActivityDefinition> MainActivities
        {
            get
            {
                return this.mainActivities.Values;
            }
        }

        #endregion

        #region Entry & Exit

        /// <summary>
        /// Private, so outside code must supply a key and a name. It creates the empty map that
        /// every other path relies on.
        /// </summary>
        private ChapterDefinition()
            : base()
        {
            this.mainActivities = new Dictionary<string, ActivityDefinition>();
        }

        public ChapterDefinition(string key,
                                 string displayableName,
                                 IEnumerable<ActivityDefinition> activities = null)
            : this()
        {
            this.Key = key;
            this.DisplayableName = displayableName;

            if (activities != null)
            {
                foreach (ActivityDefinition activity in activities)
                {
                    this.AddMainActivity(activity);
                }
            }
        }

        #endregion

        #region API

        public bool TryGetMainActivity(string key, out ActivityDefinition activity)
        {
            // A null key makes Dictionary throw ArgumentNullException instead of returning false.
            return this.mainActivities.TryGetValue(key, out activity);
        }

        public bool AddMainActivity(ActivityDefinition activity)
        {
            // The first activity with a given key wins. A later duplicate is ignored and reported
            // with false, not swapped in.
            if (activity == null || this.mainActivities.ContainsKey(activity.Key))
            {
                return false;
            }

            this.mainActivities.Add(activity.Key, activity);

            return true;
        }

        public bool RemoveMainActivity(string key)
        {
            return this.mainActivities.Remove(key);
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Writes the key, the name and an array of each activity's own serialised form, using the
        /// same field names that FromSFSObject reads.
        /// </summary>
        public ISFSObject ToSFSObject()
        {
            ISFSObject obj = new SFSObject();

            obj.PutUtfString(KeyFieldName, Key);
            obj.PutUtfString(DisplayableNameFieldName, DisplayableName);

            ISFSArray mainActivitiesArray = new SFSArray();
            foreach (ActivityDefinition activity in this.mainActivities.Values)
            {
                mainActivitiesArray.AddSFSObject(activity.ToSFSObject(true));
            }
            obj.PutSFSArray(MainActivitiesFieldName, mainActivitiesArray);

            return obj;
        }

        public static ChapterDefinition FromSFSObject(ISFSObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            ChapterDefinition inst = new ChapterDefinition();

            inst.Key = obj.GetUtfString(KeyFieldName);
            inst.DisplayableName = obj.GetUtfString(DisplayableNameFieldName);

            ISFSArray mainActivitiesArray = obj.GetSFSArray(MainActivitiesFieldName);
            // A missing activities array yields a chapter with no activities. Entries that parse
            // to null, or that repeat an earlier key, are skipped by AddMainActivity.
            if (mainActivitiesArray != null)
            {
                foreach (ISFSObject o in mainActivitiesArray)
                {
                    inst.AddMainActivity(ActivityDefinition.FromSFSObject(o));
                }
            }

            return inst;
        }

        #endregion
        
        #region Journal Bundle Keys

        /// <summary>
        /// A journal key is any EvleNex bundle key with the JRNL subtype, whatever its
        /// middle value. A null key is rejected.
        /// </summary>
        public static bool IsJournalBundleKey(BundleKey key)
        {
            return key != null &&
                key.Type == BundleType.EvleNex &&
                key.Subtype == JournalBundleKeySubtype;
        }

        public static BundleKey CreateJournalBundleKey(string chapterKey)
        {
			// The chapter key fills the middle slot, so any key made here passes
			// IsJournalBundleKey.
			return new BundleKey(BundleType.EvleNex, chapterKey, JournalBundleKeySubtype);
        }

        #endregion
    }
}
