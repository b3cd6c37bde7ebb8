/*
 * Holds an analytics event id, its properties and a log message, and sends them through
 * SegmentAnalyticsManager.Track when fired.
 */
using System;

namespace Tracking
{
    public class TrackableEvent
    {
        private readonly string id;

        public readonly string Log;

        private readonly Plist properties;

        public TrackableEvent(string id, Plist properties, string message)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }
            // Ids are prefixed, so "LevelUp" is sent as "Client.LevelUp"; an empty or null id
            // throws before this.
            this.id = "Client." + id;
            this.properties = properties;
            this.Log = message;
        }

        public void Fire(string userId, bool isAnonymous)
        {
            SegmentAnalyticsManager.Track(userId, this.id, this.properties, isAnonymous);
        }
    }
}
