/*
 * Wraps the Segment analytics client behind static Identify, Track and Alias calls. The static
 * constructor runs before the first of these and sets up the client. It turns off asynchronous
 * sending, ties the client to the tracking manager object and routes delivery failures to
 * HandleFail, which logs them with the event's name and properties.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Segment;
using Segment.Logger;
using Segment.Model;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Tracking
{
    public static class SegmentAnalyticsManager
    {
        static SegmentAnalyticsManager()
        {
            Segment.Config config = new Segment.Config();

            // Turns off asynchronous sending before the client is created from this config.
            config.SetAsync(false);

            Analytics.Initialize("YOUR_SEGMENT_WRITE_KEY", config);
            Analytics.MonoBehaviour = Singleton<TrackingManager>.Instance;
            Analytics.Client.Failed += HandleFail;
        }
        private static void HandleSuccess(BaseAction action)
        {
            Debug.Log("[SEGMENT_ANALYTICS_MANAGER] Success - " + action.UserId + ":" + action.Type);
        }

        /// <summary>
        /// Builds a failure report with the event name and each property on its own line, then logs
        /// it as an exception that wraps the original error.
        /// </summary>
        private static void HandleFail(BaseAction action, Exception e)
        {
            var details = string.Empty;

            // Segment does not expose the resulting event (Track).
            // So some reflection mojo here to retrieve the info we want.
            // args - http://developers.segment.com/docs/spec/track/
            var track = action as Segment.Model.Track;
            if (track != null)
            {

                Type type = track.GetType();

                PropertyInfo property = type.GetProperty("EventName", BindingFlags.Instance | BindingFlags.NonPublic);
                var eventName = property.GetValue(track, null) as string;
                details += "EventName: " + eventName + Environment.NewLine;

                property = type.GetProperty("Properties", BindingFlags.Instance | BindingFlags.NonPublic);
                var properties = property.GetValue(track, null) as Properties;

                // When no properties are found, only the event name is reported.
                if (properties != null)
                {
                    foreach (KeyValuePair<string, object> pair in properties)
                    {
                        details += "    " + pair.Key + ": " + pair.Value + Environment.NewLine;
                    }
                }
            }

            // Actions that are not Track events give empty details, so only the prefix is logged.
            var log = "[SEGMENT_ANALYTICS_MANAGER] Fail - " + details;
            // log as an exception so it gets reported with a stack trace
            Debug.LogException(new Exception(log, e));
        }

        /// <summary>
        /// Formats a Segment log message with its arguments as key=value pairs and forwards it to
        /// the Unity log at the matching severity.
        /// </summary>
        private static void HandleLog(Segment.Logger.Level level, string message, Dict args)
        {
            var log = "[SEGMENT_ANALYTICS_MANAGER] Log - " + message;
            if (args != null)
            {
                foreach (KeyValuePair<string, object> pair in args)
                {
                    log += " " + pair.Key + "=" + pair.Value;
                }
            }

            // Levels not listed here produce no output.
            switch (level)
            {
                case Level.Debug:
                case Level.Info:
                    Debug.Log(log);
                    break;

                case Level.Error:
                    Debug.LogError(log);
                    break;

                case Level.Warning:
                    Debug.LogWarning(log);
                    break;
            }
        }

        public static void Identify(string userId)
        {
            // The user id is also sent as the name trait.
            Analytics.Client.Identify(userId, new Traits { { "name", userId } });
        }

        public static void Track(string userId, string eventId, Dictionary<string, object> properties = null, bool isAnonymous = false)
        {
            // Entries are copied into a Segment Properties object; a null dictionary sends an
            // empty one.
            var props = new Properties();
            if (properties != null)
            {
                foreach (var item in properties)
                {
                    props.Add(item.Key, item.Value);
                }
            }

            Options opts = null;

            // For anonymous events the id is sent as the anonymous id option instead of the user
            // id; otherwise no options are passed.
            if (isAnonymous)
            {
                opts = new Options().SetAnonymousId(userId);
                // userId set to null since we're setting anonymous_id explicitly via an option
                userId = null;
            }

            Analytics.Client.Track(
                userId,
                eventId,
                props, // see http://segment.io/docs/tracking-api/track/#properties
                opts);
        }

        public static void Alias(string anonymousId, string userId)
        {
            // Links the anonymous id to the user id on the Segment side.
            Analytics.Client.Alias(anonymousId, userId);
        }
    }
}
