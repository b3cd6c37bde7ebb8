/*
 * Keeps one persistent component that turns bundle keys into URLs, runs one loader per key, and
 * answers questions about download, cache and failure state. Init first asks the server whether
 * the saved config version is current, downloads the new config and stores it encrypted when it is
 * not, then fills the key-to-partial-path table and waits for Unity's cache before setting
 * IsInitialized. The download calls read config, baseBundlePath and that table, so remote bundles
 * resolve only after Init has finished. Local sources use no config and report version -1. Config
 * versions and the cache flag are kept in PlayerPrefs between runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Requests;
using UnityEngine;

namespace Bundles
{
	public class BundleManager : MonoBehaviour
	{
		public const string BundleExtension = ".bundle";
		private const string BundleSourcePrefKey = "BundleManager.BundleSource";
		/// <summary>
		/// Version of the last downloaded config. A value of -1 means none has been stored.
		/// </summary>
		private const string CurrentConfigVersionPrefKey = "BundleManager.CurrentBundleConfigVersion";
		/// <summary>
		/// Written by MarkAllBundlesCached. When it equals CurrentConfigVersion, GetUncachedContent
		/// skips scanning.
		/// </summary>
		private const string CurrentCachedConfigVersionPrefKey = "BundleManager.CurrentCachedBundleConfigVersion";
		/// <summary>
		/// Encrypted copy of the latest downloaded config, stored under SaveableDir().
		/// </summary>
		private const string BundleConfigFilename = "LatestConfig.enc";
		/// <summary>
		/// SaveConfigFile and LoadConfigFile both pass this to EncryptionUtil, so the two must
		/// agree for a saved file to be read back.
		/// </summary>
		private const string BundleConfigPassphrase = "YOUR_BUNDLE_CONFIG_PASSPHRASE";

		private BundleConfig config;
		/// <summary>
		/// Result of the last LoadUncachedContentCoroutine run. It is null until the first scan
		/// finishes, and GetUncachedContent returns it as is afterwards.
		/// </summary>
		private List<BundleKey> uncachedContent;
		private float uncachedContentMBs;

		/// <summary>
		/// Holds one loader per key, from the first download request until UnloadBundle or
		/// UnloadAllBundles removes it. IsAssetDownloadedOrDownloading tests membership here.
		/// </summary>
		private Dictionary<BundleKey, BundleLoader> bundleDownloads = new Dictionary<BundleKey, BundleLoader>();
		/// <summary>
		/// Keyed by BundleKey.ToSerializableString() and filled by LoadConfigCoroutine for remote
		/// sources only. S3 URLs are built from these entries.
		/// </summary>
		private Dictionary<string, string> bundleKeyToPartialPath = new Dictionary<string, string>();
		/// <summary>
		/// Gets keys whose URL could not be built or whose loader raised OnFail. This class adds
		/// entries and does not remove them.
		/// </summary>
		private HashSet<BundleKey> failedBundleDownloads = new HashSet<BundleKey>();

		/// <summary>
		/// Root URL including the platform subdirectory. It is null until LoadConfigCoroutine sets
		/// it.
		/// </summary>
		private string baseBundlePath;

		public BundleManager() : base()
		{
		}

		/// <summary>
		/// On first access, creates a GameObject holding the component and keeps it across scene
		/// loads. Unity's overloaded bool test also treats a destroyed instance as missing, so a
		/// new one is made in that case.
		/// </summary>
		public static BundleManager Instance
		{
			get
			{
				if (!instance)
				{
					GameObject obj = new GameObject("_BundleManager");
					UnityEngine.Object.DontDestroyOnLoad(obj);
					instance = obj.AddComponent<BundleManager>();
				}
				return instance;
			}
		}

		public bool IsInitialized { get; private set; }
		public static BundleManager.BundleSourceType CurrentBundleSource
		{
			get
			{
				return DataSingleton<BundleSettings>.Instance.Source;
			}
		}
		/// <summary>
		/// Stored in PlayerPrefs with default 1 (on). It is read when a loader is created, so a
		/// change affects only loaders made afterwards.
		/// </summary>
		public bool UseUnityCache
		{
			get
			{
				return PlayerPrefs.GetInt("BundleManager_UseUnityCache", 1) == 1;
			}
			set
			{
				PlayerPrefs.SetInt("BundleManager_UseUnityCache", value ? 1 : 0);
			}
		}
		public int CurrentConfigVersion
		{
			get
			{
				return PlayerPrefs.GetInt(BundleManager.CurrentConfigVersionPrefKey, -1);
			}
			private set
			{
				PlayerPrefs.SetInt(BundleManager.CurrentConfigVersionPrefKey, value);
			}
		}
		private int CurrentCachedConfigVersion
		{
			get
			{
				return PlayerPrefs.GetInt(BundleManager.CurrentCachedConfigVersionPrefKey, -1);
			}
			set
			{
				PlayerPrefs.SetInt(BundleManager.CurrentCachedConfigVersionPrefKey, value);
			}
		}
		public string BaseBundlePath
		{
			get
			{
				return baseBundlePath;
			}
		}
		public IBundleConfigValueCollection Config
		{
			get
			{
				return config;
			}
		}

		protected static BundleManager instance = null;

		/// <summary>
		/// IsInitialized stays false from here until LoadConfigCoroutine finishes.
		/// </summary>
		private void Awake()
		{
			baseBundlePath = null;
			IsInitialized = false;
		}

		/// <summary>
		/// The config coroutine starts only from GetUpToDate's callback. That callback runs whether
		/// the update succeeded, failed or was skipped.
		/// </summary>
		public void Init()
		{
			if (IsInitialized)
			{
				return;
			}

			// Check for new config file, first
			GetUpToDate(() =>
			{
				StartCoroutine(LoadConfigCoroutine());
			});
		}

		/// <summary>
		/// Local uses the raw key text. S3 uses the partial path from bundleKeyToPartialPath and
		/// returns null when the key is absent or no base path is set. StreamingAssets points
		/// inside the Android package with a jar URL. ProjectAssets falls to the default case and
		/// throws. Spaces become %20: base B/ with partial path "a b/c" gives B/a%20b/c.bundle.
		/// </summary>
		private string GetFullBundlePath(BundleKey bundleKey, BundleSourceType source)
		{
			if (bundleKey == null)
			{
				return null;
			}
			string url;
			switch (source)
			{
			case BundleSourceType.Local:
				url = string.Format("{0}{1}{2}", baseBundlePath, bundleKey, BundleExtension);
				break;
			case BundleSourceType.S3:
				if (string.IsNullOrEmpty(baseBundlePath))
				{
					Debug.LogWarning("[BUNDLE.MNGR] Bundle manager didn't initialise properly but bundles are trying to be retrieved!");
					return null;
				}
				string bundlePath = GetPartialBundlePath(bundleKey);
				if (string.IsNullOrEmpty(bundlePath))
				{
					return null;
				}
				url = string.Format("{0}{1}{2}", baseBundlePath, bundlePath, BundleExtension);
				break;
			case BundleSourceType.StreamingAssets:
				// On Android, Application.dataPath is the package file, and "!/assets/" addresses
				// the streaming assets inside it.
				string assetsPath = Application.dataPath + "!/assets/";
				string abFilePrefixPath = "jar:file://";
				url = Path.Combine(abFilePrefixPath + assetsPath, bundleKey.ToString() + BundleManager.BundleExtension);
				break;
			default:
				throw new NotSupportedException();
			}
			return url.Replace(" ", "%20");
		}

		/// <summary>
		/// Local sources skip the server check. Otherwise the saved config is loaded first, so it
		/// stays in use if no newer one arrives. A non-null response carries a newer version and
		/// its URL. onFinish runs in every branch, including after a failed download.
		/// </summary>
		private void GetUpToDate(Action onFinish)
		{
			if (CurrentBundleSource.IsLocal())
			{
				if (onFinish != null)
				{
					onFinish();
				}
				return;
			}

			config = LoadConfigFile();
			// Sends -1 when no config file could be loaded. This keeps a stored version pref from
			// being reported for a config that is no longer on disk.
			int curVersion = (config == null) ? -1 : CurrentConfigVersion;
			TAExtensionRequestUtility.CheckBundleConfig(Singleton<GameCore>.Instance.SmartFox, r =>
			{
				if (r != null)
				{
					// The version pref is written only after the new config has been downloaded
					// and saved.
					Debug.Log("[BUNDLE.MNGR] Bundle config is out of date, downloading new one with version " + r.Version);
					StartCoroutine(DownloadRemoteConfigCoroutine(r.Url, delegate(BundleConfig config)
					{
						// A null config means the fetch failed or returned empty text. In that
						// case the config loaded from disk stays in this.config.
						if (config == null)
						{
							Debug.LogError("Aborting bundle update process early :-(");
							if (onFinish != null)
							{
								onFinish();
							}
							return;
						}
						CurrentConfigVersion = r.Version;
						Debug.Log("[BUNDLE.MNGR] Downloaded new bundle config of version " + CurrentConfigVersion);
						this.config = config;
						if (onFinish != null)
						{
							onFinish();
						}
					}));
				}
				else
				{
					Debug.Log("[BUNDLE.MNGR] Bundle config is already up to date at version " + CurrentConfigVersion);
					if (onFinish != null)
					{
						onFinish();
					}
				}
			},
				curVersion,
				BundleUtility.RuntimePlatformToBundlePlatform(Utils.Platform));
		}

		/// <summary>
		/// Lookup only. Unlike GetLoaderAndDownloadIfNotAlready, it never starts a download.
		/// </summary>
		private BundleLoader GetLoader(BundleKey bundleKey)
		{
			if (bundleKey == null)
			{
				return null;
			}
			BundleLoader loader;
			if (!bundleDownloads.TryGetValue(bundleKey, out loader))
			{
				return null;
			}
			return loader;
		}

		/// <summary>
		/// Creates a loader the first time a key is requested and stores it before loading
		/// finishes, so later calls share it. Unity caching is requested only for remote sources
		/// with UseUnityCache on. A loader with no request yet is started. One already running
		/// under another RequestType has its type changed instead of restarting, so a Default
		/// request asked again with DefaultHighest is promoted. retainBundleInMemory applies only
		/// when the loader is created, and cacheOnly only when it is started.
		/// </summary>
		private BundleLoader GetLoaderAndDownloadIfNotAlready(BundleKey bundleKey, RequestType type, bool retainBundleInMemory = false, bool cacheOnly = false)
		{
			if (bundleKey == null)
			{
				return null;
			}
			BundleLoader loader;
			if (!bundleDownloads.TryGetValue(bundleKey, out loader))
			{
				BundleSourceType source = GetBundleSource(bundleKey);
				string fullBundleUrl = GetFullBundlePath(bundleKey, source);
				if (string.IsNullOrEmpty(fullBundleUrl))
				{
					Debug.LogError("[BUNDLE.MNGR] Could not load bundle " + bundleKey + ", no url (probably isn't included in bundle config)");
					// No loader is created for this key, so IsAssetDownloadedOrDownloading stays
					// false for it while HasAssetDownloadFailed becomes true.
					failedBundleDownloads.Add(bundleKey);
					return null;
				}
				int version = GetBundleVersion(bundleKey);
				loader = new BundleLoader(fullBundleUrl, version, !source.IsLocal() && UseUnityCache, retainBundleInMemory);
				// The handler captures bundleKey, so the failure is recorded under the key that
				// created this loader.
				loader.OnFail += () =>
				{
					failedBundleDownloads.Add(bundleKey);
				};
				bundleDownloads[bundleKey] = loader;
			}
			if (loader.Request == null)
			{
				loader.StartLoading(type, cacheOnly);
			}
			else if (loader.Request.Type != type)
			{
				loader.Request.UpdateType(type);
			}
			return loader;
		}

		/// <summary>
		/// Returns the global source for every key.
		/// </summary>
		private BundleSourceType GetBundleSource(BundleKey key)
		{
			return CurrentBundleSource;
		}

		/// <summary>
		/// Computes baseBundlePath first. For remote sources it then copies each config key's
		/// partial path into bundleKeyToPartialPath, yielding a frame after every 200 keys; 450
		/// keys are spread over three frames. It waits for Caching.ready before marking the manager
		/// initialized.
		/// </summary>
		private IEnumerator LoadConfigCoroutine()
		{
			bool isLocal = CurrentBundleSource.IsLocal();
			baseBundlePath = BundleUtility.GetBaseBundlePathForPlatform(Utils.Platform, isLocal, config);
			if (!isLocal)
			{
				int checkedThisFrame = 0;
				// Without a config (none saved and the download failed) no key has a path.
				if (config != null)
				foreach (BundleKey k in config.Keys)
				{
					bundleKeyToPartialPath[k.ToSerializableString()] = config.PartialPathToBundle(k);
					checkedThisFrame++;
					if (checkedThisFrame >= 200)
					{
						checkedThisFrame = 0;
						yield return null;
					}
				}
				while (!UnityEngine.Caching.ready)
				{
					yield return null;
				}
			}
			Debug.Log("[BUNDLE.MNGR] Successfully initialised, all bundles will be loaded from base path \"" + baseBundlePath + "\"");
			IsInitialized = true;
		}

		/// <summary>
		/// The local config shadows the field, so this coroutine hands its result to onDownload and
		/// never sets this.config itself. An HTTP error, a null or empty URL, or empty text gives
		/// onDownload null and saves nothing. Otherwise the XML is parsed, written encrypted to
		/// disk, then passed on.
		/// </summary>
		private IEnumerator DownloadRemoteConfigCoroutine(string url, Action<BundleConfig> onDownload)
		{
			BundleConfig config = null;

			string configXml = null;
			if (!string.IsNullOrEmpty(url))
			{
				WWW www = new WWW(url);
				yield return www;

				if (!string.IsNullOrEmpty(www.error))
				{
					Debug.LogError("[BUNDLE.MNGR] Could not load config from " + url + ", \"" + www.error + "\"");
					if (onDownload != null)
					{
						onDownload(config);
					}
					yield break;
				}

				configXml = www.text;
			}
			if (string.IsNullOrEmpty(configXml))
			{
				Debug.LogError("[BUNDLE.MNGR] Null or empty config text from " + url + ", this is bad...");
				if (onDownload != null)
				{
					onDownload(config);
				}
				yield break;
			}
			config = new BundleConfig();
			config.FromXml(configXml);

			SaveConfigFile(configXml);

			Debug.Log("[BUNDLE.MNGR] Downloaded new config from \"" + url + "\" with xml \"" + configXml + "\"");

			if (onDownload != null)
			{
				onDownload(config);
			}
		}

		/// <summary>
		/// True once a loader exists or was created, not when the download has finished.
		/// </summary>
		public bool StartDownload(BundleKey bundleKey, RequestType type = RequestType.Default, bool retainBundleInMemory = false, bool cacheOnly = false)
		{
			return GetLoaderAndDownloadIfNotAlready(bundleKey, type, retainBundleInMemory, cacheOnly) != null;
		}

		/// <summary>
		/// False for keys that cannot be resolved to a URL, as well as for downloads still in
		/// progress.
		/// </summary>
		public bool IsAssetDownloadedAndStartIfNeeded(BundleKey bundleKey, RequestType type, bool retainBundleInMemory = false, bool cacheOnly = false)
		{
			BundleLoader loader = GetLoaderAndDownloadIfNotAlready(bundleKey, type, retainBundleInMemory, cacheOnly);
			return loader != null && loader.FinishedLoading;
		}

		public bool IsAssetDownloaded(BundleKey bundleKey)
		{
			BundleLoader loader = GetLoader(bundleKey);
			return loader != null && loader.FinishedLoading;
		}

		/// <summary>
		/// Stays true after UnloadBundle, because failures are kept apart from the loaders.
		/// </summary>
		public bool HasAssetDownloadFailed(BundleKey bundleKey)
		{
			return failedBundleDownloads.Contains(bundleKey);
		}

		public bool IsAssetDownloadedOrDownloading(BundleKey bundleKey)
		{
			return GetLoader(bundleKey) != null;
		}

		public float GetDownloadProgress(BundleKey bundleKey)
		{
			BundleLoader loader = GetLoader(bundleKey);
			return loader == null ? 0.0f : loader.Progress;
		}

		/// <summary>
		/// Returns the config's NumKilobytes value. It returns 0 for null keys, local sources, or
		/// when the config lookup returns nothing.
		/// </summary>
		public float GetBundleSize(BundleKey bundleKey)
		{
			if (bundleKey == null)
			{
				return 0.0f;
			}
			BundleSourceType bundleSource = GetBundleSource(bundleKey);
			if (bundleSource.IsLocal())
			{
				return 0.0f;
			}
			bool fromAdd;
			BundleConfigValue configValue = config.TryGetBundleOrAdd(bundleKey, false, out fromAdd);
			return configValue == null ? 0.0f : configValue.NumKilobytes;
		}

		/// <summary>
		/// The version passed to BundleLoader and to Caching.IsVersionCached. It is -1 for null
		/// keys, local sources or keys the config lookup does not return.
		/// </summary>
		public int GetBundleVersion(BundleKey bundleKey)
		{
			if (bundleKey == null)
			{
				return -1;
			}
			BundleSourceType bundleSource = GetBundleSource(bundleKey);
			if (bundleSource.IsLocal())
			{
				return -1;
			}
			bool fromAdd;
			BundleConfigValue configValue = config.TryGetBundleOrAdd(bundleKey, false, out fromAdd);
			return configValue == null ? -1 : configValue.Version;
		}

		/// <summary>
		/// Local bundles count as cached, and with caching off nothing does. An existing loader
		/// answers directly. Otherwise Unity's cache is queried with the same URL and version a new
		/// loader would use.
		/// </summary>
		public bool IsBundleCached(BundleKey bundleKey)
		{
			BundleSourceType bundleSource = GetBundleSource(bundleKey);
			if (bundleSource.IsLocal())
			{
				return true;
			}

			if (!UseUnityCache)
			{
				return false;
			}

			BundleLoader loader = GetLoader(bundleKey);
			if (loader != null)
			{
				return loader.IsCached;
			}

			string url = GetFullBundlePath(bundleKey, bundleSource);
			int version = GetBundleVersion(bundleKey);
			return UnityEngine.Caching.IsVersionCached(url, version);
		}

		/// <summary>
		/// Polls each frame until the asset has finished or its loader is gone. For a non-null key,
		/// action always runs and receives null if the key had no URL, the asset is not a T, or the
		/// loader was unloaded first.
		/// </summary>
		public IEnumerator DownloadAndDo<T>(BundleKey key, Action<T> action, RequestType type = RequestType.DefaultHighest, bool retainBundleInMemory = false)
			where T : UnityEngine.Object
		{
			if (key == null)
			{
				yield break;
			}
			if (!IsAssetDownloaded(key))
			{
				StartDownload(key, type, retainBundleInMemory);
			}
			while (!IsAssetDownloaded(key) && IsAssetDownloadedOrDownloading(key))
			{
				yield return null;
			}
			T asset = GetSingleAsset<T>(key);
			if (action != null)
			{
				action(asset);
			}
		}

		/// <summary>
		/// Waits like DownloadAndDo but fetches no asset, so action also runs when the key could
		/// not be resolved.
		/// </summary>
		public IEnumerator CacheAndDo(BundleKey key, Action action, RequestType type = RequestType.DefaultHighest, bool retainBundleInMemory = false)
		{
			if (key == null)
			{
				yield break;
			}
			if (!IsAssetDownloaded(key))
			{
				StartDownload(key, type, retainBundleInMemory);
			}
			while (!IsAssetDownloaded(key) && IsAssetDownloadedOrDownloading(key))
			{
				yield return null;
			}
			if (action != null)
			{
				action();
			}
		}

		/// <summary>
		/// Forgets the loader so the next request creates a new one. Failure marks are kept.
		/// </summary>
		public void UnloadBundle(BundleKey bundleKey)
		{
			BundleLoader loader = GetLoader(bundleKey);
			if (loader == null)
			{
				return;
			}
			loader.Unload();
			bundleDownloads.Remove(bundleKey);
		}

		/// <summary>
		/// Skips the music bundle whose inner key equals
		/// AR_AudioManager.Instance.roomMusicCurrentID. Keys are collected first and removed
		/// afterwards, because a Dictionary cannot be changed while it is being enumerated.
		/// </summary>
		public void UnloadAllBundles()
		{
			List<BundleKey> toRemove = new List<BundleKey>();

			foreach (KeyValuePair<BundleKey, BundleLoader> kv in bundleDownloads)
			{
				if (kv.Key.Type == BundleType.Music && kv.Key.InnerKey == AR_AudioManager.Instance.roomMusicCurrentID)
				{
					continue;
				}

				toRemove.Add(kv.Key);
				kv.Value.Unload();
			}
			foreach (BundleKey bundleKey in toRemove)
			{
				bundleDownloads.Remove(bundleKey);
			}
		}

		/// <summary>
		/// Returns an Instantiate copy so each caller gets its own object. Texture2D and AudioClip
		/// assets are returned shared instead. The result is null when there is no loader, nothing
		/// has loaded yet, or the asset is not a T.
		/// </summary>
		public T GetSingleAsset<T>(BundleKey bundleKey)
			where T : UnityEngine.Object
		{
			BundleLoader loader = GetLoader(bundleKey);
			if (loader == null)
			{
				return null;
			}
			UnityEngine.Object asset = loader.Asset;
			if (asset == null || !(asset is T))
			{
				return null;
			}
			bool instantiate = true;
			if (asset is Texture2D)
			{
				instantiate = false;
			}
			if (asset is AudioClip)
			{
				instantiate = false;
			}
			if (instantiate)
			{
				return UnityEngine.Object.Instantiate(asset) as T;
			}
			return asset as T;
		}
		/// <summary>
		/// Marks the current config version as fully cached, so GetUncachedContent reports nothing
		/// until the version changes. PlayerPrefs.Save runs only when the value actually changes.
		/// </summary>
		public void MarkAllBundlesCached()
		{
			if (CurrentCachedConfigVersion != CurrentConfigVersion)
			{
				CurrentCachedConfigVersion = CurrentConfigVersion;
				PlayerPrefs.Save();
			}
		}

		public delegate void OnGetUncachedContent(List<BundleKey> uncachedKeys, float approxMB);

		/// <summary>
		/// The return value tells whether onComplete will be called: false for local sources or
		/// when no config is loaded. If the versions match, onComplete gets (null, 0). Otherwise
		/// the first call scans every config key over several frames, and later calls reuse the
		/// stored result without rescanning.
		/// </summary>
		public bool GetUncachedContent(OnGetUncachedContent onComplete, bool ignoreConfigVersion = false)
		{
			if (CurrentBundleSource.IsLocal())
			{
				// Not going to download, so no uncached content
				return false;
			}
			if (config == null)
			{
				Debug.LogWarning("[BUNDLE] Uncached config not yet set, assuming all bundles cached");
				return false;
			}
			if (!ignoreConfigVersion && CurrentConfigVersion == CurrentCachedConfigVersion)
			{
				if (onComplete != null)
				{
					onComplete(null, 0.0f);
				}

				return true;
			}
			else if (uncachedContent == null)
			{
				StartCoroutine(LoadUncachedContentCoroutine(config.Keys, delegate
				{
					if (onComplete != null)
					{
						onComplete(uncachedContent, uncachedContentMBs);
					}
				}));

				return true;
			}
			else
			{
				if (onComplete != null)
				{
					onComplete(uncachedContent, uncachedContentMBs);
				}

				return true;
			}
		}

		/// <summary>
		/// Sums the estimates from GetApproxBundleSizeInMBs for uncached keys, not the config's
		/// sizes. It yields after every 25 keys, so 60 keys span three frames. Results are stored
		/// only after the whole loop.
		/// </summary>
		private IEnumerator LoadUncachedContentCoroutine(IEnumerable<BundleKey> sourceKeys, Action onFinish)
		{
			List<BundleKey> keys = new List<BundleKey>();
			int checkedThisFrame = 0;
			float numMBs = 0.0f;
			foreach (BundleKey k in sourceKeys)
			{
				checkedThisFrame++;
				bool isCached = BundleManager.Instance.IsBundleCached(k);
				if (!isCached)
				{
					keys.Add(k);

					numMBs += BundleUtility.GetApproxBundleSizeInMBs(k);
				}
				if (checkedThisFrame >= 25)
				{
					checkedThisFrame = 0;
					yield return null;
				}
			}
			uncachedContent = keys;
			uncachedContentMBs = numMBs;
			if (onFinish != null)
			{
				onFinish();
			}
		}

		/// <summary>
		/// Android and iOS write to persistentDataPath, and every other platform to the streaming
		/// assets directory.
		/// </summary>
		private static string SaveableDir()
		{
			RuntimePlatform platform = Utils.Platform;
			switch (platform)
			{
			case RuntimePlatform.Android:
			case RuntimePlatform.IPhonePlayer:
				return Application.persistentDataPath + Path.DirectorySeparatorChar;
			default:
				return Utils.StreamingAssetsDirectory;
			}
		}

		/// <summary>
		/// Returns null when no saved file exists. Otherwise it decrypts the XML written by
		/// SaveConfigFile.
		/// </summary>
		private static BundleConfig LoadConfigFile()
		{
			string file = BundleManager.SaveableDir() + BundleManager.BundleConfigFilename;
			if (!File.Exists(file))
			{
				return null;
			}
			string encryptedConfigText = File.ReadAllText(file);
			string configXml = EncryptionUtil.Decrypt(encryptedConfigText, BundleManager.BundleConfigPassphrase);
			BundleConfig config = new BundleConfig();
			config.FromXml(configXml);
			return config;
		}

		/// <summary>
		/// Creates the directory if it is missing and replaces any earlier config file.
		/// </summary>
		private static void SaveConfigFile(string configXml)
		{
			string dir = BundleManager.SaveableDir();
			string file = dir + BundleManager.BundleConfigFilename;
			string encrypted = EncryptionUtil.Encrypt(configXml, BundleManager.BundleConfigPassphrase);
			if (!Directory.Exists(dir))
			{
				Directory.CreateDirectory(dir);
			}
			File.WriteAllText(file, encrypted);
		}

		/// <summary>
		/// Null when LoadConfigCoroutine recorded no path for the key.
		/// </summary>
		public string GetPartialBundlePath(BundleKey bundleKey)
		{
			string path;
			bundleKeyToPartialPath.TryGetValue(bundleKey.ToSerializableString(), out path);
			return path;
		}

		/// <summary>
		/// When an icon and a loading image are given, shows the image from Resources and enables
		/// its AutoMoveAndRotate. On arrival the bundle texture replaces it, rotation is turned off
		/// and the angles reset to zero. If the asset comes back null, the loading image stays. The
		/// bundle is requested with retainBundleInMemory set to true.
		/// </summary>
		public IEnumerator DownloadAndSetUITexture(UITexture uiTex, BundleKey key, bool texIsIcon = false, string loadingImage = "")
		{
			if (loadingImage != string.Empty && texIsIcon)
			{
				uiTex.mainTexture = Resources.Load<Texture2D>(loadingImage);
				AutoMoveAndRotate rotate = uiTex.GetComponent<AutoMoveAndRotate>();
				if (rotate)
				{
					rotate.enabled = true;
				}
			}
			Action<Texture2D> onDownload = delegate(Texture2D asset)
			{
				if (asset == null)
				{
					return;
				}
				uiTex.mainTexture = asset;
				if (texIsIcon)
				{
					AutoMoveAndRotate abVersion = uiTex.GetComponent<AutoMoveAndRotate>();
					if (abVersion)
					{
						abVersion.enabled = false;
					}
					uiTex.transform.eulerAngles = Vector3.zero;
				}
			};

			yield return StartCoroutine(DownloadAndDo(key, onDownload, RequestType.UITextureBundleDefault, true));
		}

		public enum BundleSourceType
		{
			ProjectAssets = -1,
			Local = 0,
			S3 = 1,
			StreamingAssets = 2
		}
	}
}
