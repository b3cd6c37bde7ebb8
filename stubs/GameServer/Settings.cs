// Stands in for the game's SmartFox server: its settings file (settings.json).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace GameServerStandIn
{
    public class ServerSettings
    {
        public class Endpoint
        {
            public string Name { get; set; }
            public string Host { get; set; } = "127.0.0.1";
            public int Port { get; set; }
        }

        public class BundleConfigEntry
        {
            /// <summary>The newest bundle config version; a client with an older one is sent the file.</summary>
            public int Version { get; set; }
            /// <summary>The config file, relative to the settings file; none means every client is up to date.</summary>
            public string File { get; set; }
        }

        public int ApiPort { get; set; } = 18080;
        public string Version { get; set; } = "1.0.0";
        public List<Endpoint> Servers { get; set; } = new List<Endpoint>();
        public string AccountsFile { get; set; } = "accounts.json";
        /// <summary>The item definitions (XML, one &lt;item&gt; each), relative to the settings file.</summary>
        public string ItemsFile { get; set; }
        /// <summary>The game's rooms (XML: each room's key, variables and ROOM_CONFIG), relative to the settings file.</summary>
        public string RoomsFile { get; set; }
        /// <summary>The prop definitions (XML, one &lt;prop key="prefab"&gt; each, with its dialogue graphs).</summary>
        public string PropsFile { get; set; }
        /// <summary>The NPC definitions (XML, one &lt;npc&gt; each).</summary>
        public string NpcsFile { get; set; }
        /// <summary>The quest definitions (XML, one &lt;quest&gt; each, with its rooms).</summary>
        public string QuestsFile { get; set; }
        /// <summary>The character levels (XML, one &lt;level&gt; each, with the RP it needs and its rewards).</summary>
        public string LevelsFile { get; set; }
        /// <summary>The memberships the store sells (XML, one &lt;membership id name cost&gt; each).</summary>
        public string StoreFile { get; set; }
        /// <summary>The battles (XML: the mob types with their combatants and moves, the loot tables).</summary>
        public string BattlesFile { get; set; }
        /// <summary>The academy's chapters and their learning activities (XML, one &lt;chapter&gt; each).</summary>
        public string AcademyFile { get; set; }
        /// <summary>The host names (of addresses the client names) that resolve to this HTTP API, as a hosts file would map
        /// them; the start and the tests give them to the engine.</summary>
        public List<string> Hosts { get; set; } = new List<string>();
        /// <summary>The data files the HTTP API serves: each path (e.g. "/static/TipsXML.xml") with its file, relative to
        /// the settings file.</summary>
        public Dictionary<string, string> Files { get; set; } = new Dictionary<string, string>();
        /// <summary>The path under which the HTTP API receives the client's log uploads (a log collector).</summary>
        public string LogCollector { get; set; }
        public string GameZone { get; set; } = "Aetherlight";
        public bool RequireActivation { get; set; }
        public List<string> AccessKeys { get; set; } = new List<string>();
        public BundleConfigEntry BundleConfig { get; set; } = new BundleConfigEntry();

        /// <summary>The folder of the settings file; data files are named relative to it.</summary>
        public string Folder { get; set; }

        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            WriteIndented = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        public static ServerSettings Load(string path)
        {
            var settings = JsonSerializer.Deserialize<ServerSettings>(File.ReadAllText(path), Json);
            settings.Folder = Path.GetDirectoryName(Path.GetFullPath(path));
            return settings;
        }

        public string PathOf(string file) => file == null ? null : Path.Combine(Folder, file);
    }
}
