/*
 * Counts activity events by type and, on each flush, logs the per-minute rate of each type for the
 * quest and task that were current since the last flush. The first Flush only starts the measuring
 * window. Every flush resets all counts to zero and stores the new window start and keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Tracking
{
    public class ActivityTracker : MonoBehaviour
    {
        private readonly Dictionary<ActivityType, int> activityCounts = new Dictionary<ActivityType, int>();

        private string questKey;

        private string questTaskKey;

        private bool isInit;

        private DateTime flushTime;

        public void OnActivity(ActivityType type)
        {
            int count;
            // TryGetValue leaves count at 0 for a missing type, so the first event records 1.
            activityCounts.TryGetValue(type, out count);
            activityCounts[type] = count + 1;
        }

        public void Flush(DateTime time, string questKey, string questTaskKey)
        {
            if (isInit)
            {
                // Log the current activity counts.
                float interval = (float)(time - flushTime).TotalMinutes;
                var plist = new Plist();
                plist.Add("quest", this.questKey);
                plist.Add("questTask", this.questTaskKey);
                foreach (var pair in activityCounts)
                {
                    var typeName = pair.Key.ToString();
                    var average = Mathf.Approximately(interval, 0f) ? 0f : (float)pair.Value / interval;
                    plist.Add(typeName, average);
                    Log.TrackGA("ActivityPerMinute:" + typeName + ":" + this.questKey + ":" + this.questTaskKey, average);
                }
                Log.TrackEvent("ActivityPerMinute", plist);
            }
            else
            {
                isInit = true;
            }

            // Reset the activity counts.
            activityCounts.Clear();
            // Every enum value is seeded with 0, so types with no activity are still logged at the
            // next flush.
            foreach (ActivityType type in Enum.GetValues(typeof(ActivityType)).Cast<ActivityType>())
            {
                activityCounts[type] = 0;
            }

            // Save flush time and current quest/task keys.
            flushTime = time;
            this.questKey = questKey;
            this.questTaskKey = questTaskKey;
        }
    }
}
