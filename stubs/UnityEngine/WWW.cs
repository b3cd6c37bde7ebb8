// Part of the stand-in for the Unity engine: WWW (file:// and loopback HTTP for real, and the host names EngineHost.Hosts
// maps to a loopback address; other hosts fail), AssetBundle and Caching.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(30) };
        static readonly List<WWW> pending = new List<WWW>();

        readonly string address;
        Task task;
        byte[] data;
        string err;
        volatile bool done;
        AssetBundle bundle;
        int cacheVersion = -1;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            address = url;
            Begin(postData, headers);
        }

        WWW(string url, int version)
        {
            address = url;
            cacheVersion = version;
            var cached = Caching.Get(url, version);
            if (cached != null) Finish(cached, null);
            else Begin(null, null);
        }

        static bool IsLoopback(string host) =>
            host.Equals("localhost", StringComparison.OrdinalIgnoreCase) || (IPAddress.TryParse(host.Trim('[', ']'), out var ip) && IPAddress.IsLoopback(ip));

        void Begin(byte[] postData, Dictionary<string, string> headers)
        {
            if (!Uri.TryCreate(address, UriKind.Absolute, out var uri))
            {
                Finish(new byte[0], "Malformed URL: " + address);
                return;
            }
            if (uri.IsFile)
            {
                try { Finish(File.ReadAllBytes(uri.LocalPath), null); }
                catch (Exception) { Finish(new byte[0], "Couldn't open file " + uri.LocalPath); }
                return;
            }
            if (uri.Scheme != "http" && uri.Scheme != "https")
            {
                Finish(new byte[0], "Unsupported protocol: " + uri.Scheme);
                return;
            }
            if (EngineHost.Hosts.TryGetValue(uri.Host, out var mapped))
                uri = new Uri("http://" + mapped + uri.PathAndQuery);
            // After host mapping, any host that is not loopback ends here with this error and no
            // request is sent, where Unity would contact the real server.
            if (!IsLoopback(uri.Host))
            {
                Finish(new byte[0], "Could not resolve host: " + uri.Host);
                return;
            }
            // The loopback servers here speak plain HTTP (no certificates on this machine): https goes as http.
            if (uri.Scheme == "https") uri = new UriBuilder(uri) { Scheme = "http", Port = uri.Port }.Uri;
            var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri);
            if (postData != null)
            {
                req.Content = new ByteArrayContent(postData);
                req.Content.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            }
            foreach (var h in headers ?? new Dictionary<string, string>())
            {
                if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && req.Content != null)
                    req.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(h.Value);
                else if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    req.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            task = Send(req);
            lock (pending) pending.Add(this);
        }

        async Task Send(HttpRequestMessage req)
        {
            try
            {
                using var resp = await http.SendAsync(req).ConfigureAwait(false);
                var body = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                Finish(body, resp.IsSuccessStatusCode ? null : (int)resp.StatusCode + " " + resp.ReasonPhrase);
            }
            catch (Exception e)
            {
                Finish(new byte[0], e is TaskCanceledException ? "Request timeout" : e.Message);
            }
        }

        void Finish(byte[] body, string error)
        {
            data = body;
            err = error;
            if (error == null && cacheVersion >= 0) Caching.Put(address, cacheVersion, body);
            done = true;
        }

        // The frame loop waits up to one frame of real time for pending requests.
        internal static void WaitPending(float seconds)
        {
            Task[] tasks;
            lock (pending)
            {
                pending.RemoveAll(w => w.done);
                tasks = pending.Select(w => w.task).ToArray();
            }
            if (tasks.Length > 0) Task.WaitAny(tasks, (int)(seconds * 1000));
        }

        public string url => address;
        public bool isDone => done;
        /// <summary>
        /// Only 0 or 1 in this stub; Unity's progress moves through fractions while the download
        /// runs.
        /// </summary>
        public float progress => done ? 1f : 0f;
        public string error => done ? err : null;
        /// <summary>
        /// Stored but never read in this stub; Unity uses it as the priority of asset bundle
        /// decompression.
        /// </summary>
        public ThreadPriority threadPriority { get; set; } = ThreadPriority.Normal;
        internal byte[] bytes => done ? data : new byte[0];

        public string text
        {
            get
            {
                if (!done) return "";
                var s = Encoding.UTF8.GetString(data);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        // The downloaded bytes read as an asset bundle file.
        public AssetBundle assetBundle
        {
            get
            {
                if (!done || err != null) return null;
                return bundle ??= AssetBundle.Parse(data, address);
            }
        }

        /// <summary>
        /// Does nothing in this stub; Unity's Dispose aborts a running download and frees its data.
        /// </summary>
        public void Dispose() { }

        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url, version);
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object loaded;
        public Object asset => loaded;
    }

    // An asset bundle file: <AssetBundle> holding root <GameObject> prefabs, <TextAsset name="x">text</TextAsset>
    // and other assets as <Asset type="T" name="x" field="value" .../>.
    public sealed class AssetBundle : Object
    {
        readonly List<Object> assets = new List<Object>();

        internal static AssetBundle Parse(byte[] data, string source)
        {
            try
            {
                var s = Encoding.UTF8.GetString(data).TrimStart('\uFEFF');
                var root = XDocument.Parse(s).Root;
                if (root.Name.LocalName != "AssetBundle") throw new FormatException("not an <AssetBundle> file");
                var b = new AssetBundle { name = Path.GetFileNameWithoutExtension(source) };
                foreach (var e in root.Elements())
                {
                    if (e.Name.LocalName == "GameObject") b.assets.Add(Prefabs.Build(e));
                    else if (e.Name.LocalName == "TextAsset") b.assets.Add(new TextAsset { name = (string)e.Attribute("name") ?? "", content = e.Value });
                    else if (e.Attribute("type") != null && Prefabs.BuildAsset(e, (string)e.Attribute("name") ?? "") is Object o) b.assets.Add(o);
                }
                return b;
            }
            catch (Exception e)
            {
                Debug.LogError("The asset bundle '" + source + "' can't be loaded: " + e.Message);
                return null;
            }
        }

        public Object Load(string name, Type type)
        {
            if (destroyed) return null;
            var n = Path.GetFileNameWithoutExtension(name ?? "");
            return assets.Where(a => a.name.Equals(n, StringComparison.OrdinalIgnoreCase)).Select(a => Resources.Fit(a, type)).FirstOrDefault(a => a != null);
        }

        /// <summary>
        /// The bundle is searched before this returns, so the request is already finished; Unity
        /// runs the load in the background over later frames.
        /// </summary>
        public AssetBundleRequest LoadAsync(string name, Type type) => new AssetBundleRequest { loaded = Load(name, type) };

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
                foreach (var a in assets) Engine.DestroyNow(a);
            assets.Clear();
            destroyed = true;
        }
    }

    public static class Caching
    {
        /// <summary>
        /// Kept only in memory for the life of the process; Unity's cache is stored on disk and
        /// survives between runs.
        /// </summary>
        static readonly Dictionary<(string, int), byte[]> stored = new Dictionary<(string, int), byte[]>();

        public static bool ready => true;

        public static bool IsVersionCached(string url, int version)
        {
            lock (stored) return stored.ContainsKey((url, version));
        }

        internal static byte[] Get(string url, int version)
        {
            lock (stored) return stored.TryGetValue((url, version), out var b) ? b : null;
        }

        internal static void Put(string url, int version, byte[] data)
        {
            lock (stored) stored[(url, version)] = data;
        }

        internal static void Clear()
        {
            lock (stored) stored.Clear();
        }
    }
}
