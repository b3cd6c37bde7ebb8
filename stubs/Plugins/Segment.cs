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

    public abstract class BaseAction
    {
        public string Type { get; set; }
        public string UserId { get; set; }
        public Options Options { get; set; }
    }

    public class Track : BaseAction
    {
        internal string EventName { get; set; }
        internal Properties Properties { get; set; }
    }

    public class Identify : BaseAction
    {
        public IDictionary<string, object> Traits { get; set; }
    }

    public class Alias : BaseAction
    {
        public string PreviousId { get; set; }
    }
}

namespace Segment.Logger
{
    public enum Level
    {
        Debug,
        Info,
        Warning,
        Error
    }
}

namespace Segment
{
    using Segment.Model;

    public delegate void FailedHandler(BaseAction action, Exception e);

    public class Config
    {
        public bool Async { get; private set; } = true;

        public Config()
        {
        }

        public Config SetAsync(bool async)
        {
            Async = async;
            return this;
        }
    }

    public class Client
    {
        public event FailedHandler Failed;
        public string WriteKey { get; }
        public Config Config { get; }
        public List<BaseAction> Actions { get; } = new List<BaseAction>();

        public Client(string writeKey, Config config)
        {
            WriteKey = writeKey;
            Config = config;
        }

        public void Identify(string userId, IDictionary<string, object> traits)
        {
            Actions.Add(new Identify { Type = "identify", UserId = userId, Traits = traits });
        }

        public void Track(string userId, string eventName, IDictionary<string, object> properties, Options options)
        {
            Properties props = properties as Properties;
            if (props == null && properties != null)
            {
                props = new Properties();
                foreach (KeyValuePair<string, object> pair in properties) props[pair.Key] = pair.Value;
            }
            Actions.Add(new Track { Type = "track", UserId = userId, EventName = eventName, Properties = props, Options = options });
        }

        public void Alias(string previousId, string userId)
        {
            Actions.Add(new Alias { Type = "alias", UserId = userId, PreviousId = previousId });
        }
    }

    public static class Analytics
    {
        public static Client Client { get; private set; }
        public static UnityEngine.MonoBehaviour MonoBehaviour { get; set; }

        public static void Initialize(string writeKey, Config config)
        {
            Client = new Client(writeKey, config);
        }
    }
}
