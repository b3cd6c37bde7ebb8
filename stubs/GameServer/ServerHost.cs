// Stands in for the game's SmartFox server: the host that starts every endpoint and the loopback HTTP API, with test hooks.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Sfs2X.Entities.Data;
using Sfs2X.Util;

namespace GameServerStandIn
{
    /// <summary>Answers one HTTP request: the body in, the status and JSON body out.</summary>
    public delegate (int status, string body) RouteHandler(string requestBody, HttpListenerRequest request);

    public class ServerHost
    {
        internal readonly object Sync = new object();
        private readonly Dictionary<string, RouteHandler> routes = new Dictionary<string, RouteHandler>();
        private readonly HashSet<string> accessKeys;
        private HttpListener listener;

        private ServerHost(ServerSettings settings, string dataFolder)
        {
            Settings = settings;
            Version = settings.Version;
            RequireActivation = settings.RequireActivation;
            accessKeys = new HashSet<string>(settings.AccessKeys ?? new List<string>());
            Accounts = new AccountStore(settings.PathOf(settings.AccountsFile), dataFolder == null ? null : Path.Combine(dataFolder, "accounts.json"));
            Data = new GameData(settings);
            Endpoints = settings.Servers.Select(s => new GameEndpoint(this, s, settings.GameZone)).ToList();
            LoginCommands.Register(Commands);
            GameCommands.Register(Commands);
            SocialCommands.Register(Commands);
            BattleCommands.Register(Commands);
            AcademyCommands.Register(Commands);
            AddRoute("GET", "/servers", (body, req) => (200, JsonSerializer.Serialize(Endpoints.Select(e => new
            {
                name = e.Name, host = e.Host, port = e.Port, onlinePlayers = e.OnlinePlayers
            }))));
            // A password reset: there is no mail here, so the reset instructions are printed for a known user.
            AddRoute("POST", "/user/reset-request", (body, req) =>
            {
                string name = JsonDocument.Parse(body).RootElement.TryGetProperty("username", out JsonElement n) ? n.GetString() : null;
                Account account = name == null ? null : Accounts.Find(name);
                if (account == null)
                {
                    return (404, "{\"error\":\"unknown user\"}");
                }
                Console.WriteLine("[GameServer] Password reset instructions for " + account.Username + " sent to " + account.Email);
                return (200, "{\"success\":true}");
            });
            foreach (KeyValuePair<string, string> file in settings.Files)
            {
                AddRoute("GET", file.Key, (body, req) => (200, File.ReadAllText(settings.PathOf(file.Value))));
            }
            // The client's log chunks (decompressed as they arrive) are kept, in order.
            if (settings.LogCollector != null)
            {
                AddRoute("POST", settings.LogCollector.TrimEnd('/') + "/*", (body, req) =>
                {
                    lock (LogUploads)
                    {
                        LogUploads.Add(body);
                    }
                    Console.WriteLine("[GameServer] Log upload received: " + body.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length + " line(s)");
                    return (200, "{\"success\":true}");
                });
            }
        }

        /// <summary>Reads the settings file, registers every game server endpoint and starts the HTTP API on 127.0.0.1:apiPort.
        /// dataFolder, when given, keeps the accounts (registrations included) between runs.</summary>
        public static ServerHost Start(string settingsPath, string dataFolder = null)
        {
            var host = new ServerHost(ServerSettings.Load(settingsPath), dataFolder);
            foreach (GameEndpoint e in host.Endpoints)
            {
                LocalEndpoints.Register(e.Host, e.Port, e);
            }
            host.StartApi();
            return host;
        }

        public ServerSettings Settings { get; }
        public AccountStore Accounts { get; }
        public GameData Data { get; }
        public CommandTable Commands { get; } = new CommandTable();
        public List<GameEndpoint> Endpoints { get; }
        /// <summary>The server version GET_GAME_VERSION reports.</summary>
        public string Version { get; set; }
        /// <summary>When true, the game zone refuses accounts not yet activated (error 44).</summary>
        public bool RequireActivation { get; set; }
        /// <summary>host:port of the HTTP API, as GET_GAME_VERSION gives it (the client puts the scheme in front).</summary>
        public string ApiAddress => "127.0.0.1:" + Settings.ApiPort;
        /// <summary>The log uploads received (each chunk's text), in order.</summary>
        public List<string> LogUploads { get; } = new List<string>();
        /// <summary>The player reports (REPORT_USER) and feedback (SAVE_USER_REPORT) received, in order.</summary>
        public List<UserReport> Reports { get; } = new List<UserReport>();

        public GameEndpoint GetEndpoint(string name) => Endpoints.FirstOrDefault(e => e.Name == name);

        public void Stop()
        {
            foreach (GameEndpoint e in Endpoints)
            {
                e.SetDown(true);
                LocalEndpoints.Unregister(e.Host, e.Port, e);
            }
            if (listener != null)
            {
                listener.Close();
                listener = null;
            }
        }

        // ---- test hooks ----

        public void SetUserStatus(string userName, string status)
        {
            Account a = Accounts.Find(userName) ?? throw new ArgumentException("No account " + userName);
            a.Status = status;
            Accounts.Save();
        }

        /// <summary>Every endpoint (or the named one) drops its connections and refuses new ones.</summary>
        public void TakeDown(string serverName = null) => ForEndpoints(serverName, e => e.SetDown(true));

        public void BringUp(string serverName = null) => ForEndpoints(serverName, e => e.SetDown(false));

        private void ForEndpoints(string serverName, Action<GameEndpoint> a)
        {
            foreach (GameEndpoint e in Endpoints.Where(e => serverName == null || e.Name == serverName))
            {
                a(e);
            }
        }

        public void SetServerVersion(string version) => Version = version;

        private readonly HashSet<string> acceptedPayments = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The user's next PAYMENT is paid (no card is charged otherwise).</summary>
        public void AcceptNextPayment(string userName)
        {
            lock (acceptedPayments)
            {
                acceptedPayments.Add(userName);
            }
        }

        internal bool TakeAcceptedPayment(string userName)
        {
            lock (acceptedPayments)
            {
                return acceptedPayments.Remove(userName);
            }
        }

        /// <summary>Gives the account a permission (e.g. an episode, as a verified purchase would), and tells the user if logged in.</summary>
        public void GrantPermission(string userName, string code) =>
            SocialCommands.Grant(this, Accounts.Find(userName) ?? throw new ArgumentException("No account " + userName), code);

        /// <summary>Sets a user variable of the named user on every server where they are logged into the game zone.</summary>
        internal void SetOnlineUserVariable(string userName, Sfs2X.Entities.Variables.UserVariable variable)
        {
            foreach (GameEndpoint e in Endpoints)
            {
                ServerUser user = e.GetZone(Settings.GameZone)?.FindUser(userName);
                if (user != null)
                {
                    e.SetUserVariables(user, new[] { variable });
                }
            }
        }

        public string GetActivationCode(string userName) => Accounts.Find(userName)?.ActivationCode;

        public void AddAccessKey(string key)
        {
            lock (accessKeys)
            {
                accessKeys.Add(key);
            }
        }

        public bool IsAccessKeyValid(string key)
        {
            lock (accessKeys)
            {
                return key != null && accessKeys.Contains(key);
            }
        }

        /// <summary>An admin message (e.g. "ACCOUNT_RESET") to every logged-in user, or only to the named one.</summary>
        public void SendAdminMessage(string message, SFSObject data = null, string userName = null)
        {
            foreach (GameEndpoint e in Endpoints)
            {
                e.SendAdminMessage(message, data, userName);
            }
        }

        // ---- HTTP API ----

        /// <summary>Adds a route of the HTTP API, e.g. AddRoute("POST", "/user/reset-request", ...); a path ending in "/*"
        /// takes every path under it.</summary>
        public void AddRoute(string method, string path, RouteHandler handler) => routes[method.ToUpperInvariant() + " " + path.TrimEnd('/')] = handler;

        private void StartApi()
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + Settings.ApiPort + "/");
            listener.Start();
            HttpListener l = listener;
            Task.Run(async () =>
            {
                while (l.IsListening)
                {
                    HttpListenerContext ctx;
                    try
                    {
                        ctx = await l.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Serve(ctx);
                }
            });
        }

        private void Serve(HttpListenerContext ctx)
        {
            int status;
            string body;
            try
            {
                Stream input = ctx.Request.InputStream;
                if (string.Equals(ctx.Request.Headers["Content-Encoding"], "gzip", StringComparison.OrdinalIgnoreCase))
                {
                    input = new GZipStream(input, CompressionMode.Decompress);
                }
                string requestBody = new StreamReader(input, Encoding.UTF8).ReadToEnd();
                string key = ctx.Request.HttpMethod.ToUpperInvariant() + " " + ctx.Request.Url.AbsolutePath.TrimEnd('/');
                RouteHandler handler = routes.TryGetValue(key, out var exact) ? exact
                    : routes.Where(r => r.Key.EndsWith("/*") && key.StartsWith(r.Key.TrimEnd('*'))).Select(r => r.Value).FirstOrDefault();
                (status, body) = handler != null ? handler(requestBody, ctx.Request) : (404, "{\"error\":\"not found\"}");
            }
            catch (Exception e)
            {
                Console.WriteLine("[GameServer] API request failed: " + e.Message);
                (status, body) = (500, "{\"error\":\"server error\"}");
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }
}
