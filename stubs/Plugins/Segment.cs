// Stands in for Segment analytics: the client records each call in Client.Actions and sends nothing.
using System;
using System.Collections.Generic;

namespace Segment.Model
{
    public class Dict : Dictionary<string, object>
    {
    }

    public class Traits : Dict
    {
    }

    public class Properties : Dict
    {
    }

    public class Options
    {
        public string AnonymousId { get; private set; }

        public Options SetAnonymousId(string anonymousId)
        {
            AnonymousId = anonymousId;
            return this;
        }
    }

    // Identify and Alias are recorded as a plain action with their data in Properties.
    public class BaseAction
    {
        public string Type { get; set; }
        public string UserId { get; set; }
        public Options Options { get; set; }
        internal Properties Properties { get; set; }
    }

    // The event name is read by reflection, as a non-public property.
    public class Track : BaseAction
    {
        internal string EventName { get; set; }
    }
}

namespace Segment.Logger
{
    public enum Level { Debug, Info, Warning, Error }
}

namespace Segment
{
    using Segment.Model;

    public delegate void FailedHandler(BaseAction action, Exception e);

    public class Config
    {
        public bool Async { get; private set; } = true;

        public Config SetAsync(bool async)
        {
            Async = async;
            return this;
        }
    }

    // Nothing is sent, so nothing fails: Failed is never raised.
    public class Client
    {
        public event FailedHandler Failed;
        public List<BaseAction> Actions { get; } = new List<BaseAction>();

        public void Identify(string userId, IDictionary<string, object> traits)
        {
            Actions.Add(new BaseAction { Type = "identify", UserId = userId, Properties = Copy(traits) });
        }

        public void Track(string userId, string eventName, IDictionary<string, object> properties, Options options)
        {
            Actions.Add(new Track { Type = "track", UserId = userId, EventName = eventName, Properties = Copy(properties), Options = options });
        }

        public void Alias(string previousId, string userId)
        {
            Actions.Add(new BaseAction { Type = "alias", UserId = userId, Properties = new Properties { { "previousId", previousId } } });
        }

        static Properties Copy(IDictionary<string, object> values)
        {
            Properties props = new Properties();
            if (values != null) foreach (KeyValuePair<string, object> pair in values) props[pair.Key] = pair.Value;
            return props;
        }
    }

    public static class Analytics
    {
        public static Client Client { get; private set; }
        public static UnityEngine.MonoBehaviour MonoBehaviour { get; set; }
        public static string WriteKey { get; private set; }

        /// <summary>
        /// The config is ignored here, unlike Segment's Analytics.Initialize, which builds the
        /// client from it (for example whether sending is asynchronous).
        /// </summary>
        public static void Initialize(string writeKey, Config config)
        {
            WriteKey = writeKey;
            Client = new Client();
        }
    }
}
