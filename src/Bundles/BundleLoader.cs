/*
 * Downloads a single asset bundle through the shared RequestManager queue and extracts its object
 * named mainAsset. A caller constructs a loader and calls StartLoading once. It then watches
 * Progress, FinishedLoading and Asset as the request's callbacks update them, and calls Unload to
 * cancel and release. If a queued request for the same URL already exists, the loader attaches its
 * callbacks to that request instead of queuing a second download. Downloads go through Unity's
 * versioned cache or a plain WWW, depending on useUnityCache.
 */
using System;
using System.Collections;
using Requests;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Bundles
{
	internal class BundleLoader
	{
		private const string ContainedAssetName = "mainAsset";

	    /// <summary>
	    /// Invoked from the finish callback when the request fails or reports a WWW error; the
	    /// no-op default lets it be called without a null check.
	    /// </summary>
	    public Action OnFail = () => { };

		private readonly string url;
		private readonly int version;
		private readonly bool useUnityCache;
		private readonly bool retainBundleInMemory;
		/// <summary>
		/// Held only when retainBundleInMemory is set, so Unload can release it later.
		/// </summary>
		private AssetBundle sourceBundle;

		public float Progress { get; private set; }

		public Object Asset { get; private set; }

		public bool FinishedLoading { get; private set; }

        public bool IsCached { get; private set; }

        private Request request;

        public Request Request { get { return request; } }

        // Shared by all loaders so that a joining loader can move it behind its own handler.
        private static readonly Action<Request> DisposeRequestWww = r => { if (r.WWW != null) r.WWW.Dispose(); };

		public BundleLoader(string url, int version, bool useUnityCache, bool retainBundleInMemory = false)
		{
			this.url = url;
			this.version = version;
			this.useUnityCache = useUnityCache;
			this.retainBundleInMemory = retainBundleInMemory;

			sourceBundle = null;
			Progress = 0f;
			Asset = null;
            FinishedLoading = false;

            // Checked once here and passed to any new Request; always false when the Unity cache
            // is not used.
            IsCached = FindOutIsCached();
        }

		private void CleanupAfterLoad(WWW www)
		{
			FinishedLoading = true;
			if (www != null)
				www.Dispose();
		}

		private WWW CreateBundleDownloadRequest()
		{
            // Without the Unity cache the version number is not used.
            if (!useUnityCache)
                return new WWW(url);  // custom downloader -> loads using UnityEngine.WWW
			Debug.Log(string.Format("[BUNDLE.LOAD] Url \"{0}\" and version {1} cached: {2}", url, version, IsCached));
			return WWW.LoadFromCacheOrDownload(url, version); // Unity cache and downloader
		}

        private bool FindOutIsCached()
        {
            if (!useUnityCache)
                return false;
            return Caching.IsVersionCached(url, version);
        }

		private void LoadBundle(AssetBundle bundle)
		{
			Asset = bundle.Load(ContainedAssetName, typeof(Object));

			if (Asset == null)
				Debug.LogWarning("[BUNDLE.LOAD] Asset not found in bundle from \"" + url + "\"");

			// Unload(false) frees the bundle's data but keeps Asset usable; keeping the bundle
			// instead lets Unload later tear both down.
			if (retainBundleInMemory)
				sourceBundle = bundle;
			else
				bundle.Unload(false);
		}

		private IEnumerator LoadBundleAsyncCoroutine(WWW www)
		{
			var bundle = www.assetBundle;

			var abr = bundle.LoadAsync(ContainedAssetName, typeof(Object));
			yield return abr;

			Asset = abr.asset;

			if (Asset == null)
				Debug.LogWarning("[BUNDLE.LOAD] Asset not found in bundle from \"" + url + "\"");

			if (retainBundleInMemory)
				sourceBundle = bundle;
			else
				bundle.Unload(false);
		}

		internal void StartLoading(RequestType type, bool cacheOnly = false)
		{
            Action<Request> onProgress = r => {
                Progress = r.WWW.progress;
            };

            // Set only inside startRequest, so it stays 0 for a loader that joined an existing
            // request, and that loader skips the download-time tracking.
            var startTime = 0f;
            Action<Request> onFinished = r =>
            {
                Progress = 1f;

                // On failure FinishedLoading is still set and request is cleared, so a later
                // Unload does not try to cancel it.
                if (!r.IsOk || !string.IsNullOrEmpty(r.WWW.error))
                {
                    Debug.LogError("[BUNDLE.LOAD] Failed or gave up loading bundle from " + url + ": " + r.WWW.error);

                    OnFail();

                    CleanupAfterLoad(null);
                    request = null;
                    return;
                }

                if (!Mathf.Approximately(startTime, 0f) && r.Type == RequestType.RoomBundle)
                {
                    var t = Time.realtimeSinceStartup - startTime;
                    Log.TrackGA("DownloadTime:" + r.Type + ":" + r.Id, t);
                }

                // With cacheOnly the bundle is only downloaded and Asset stays null.
                if (!cacheOnly)
                {
                    var bundle = r.WWW.assetBundle;
                    LoadBundle(bundle);
                }
                CleanupAfterLoad(null);
            };

            if (Singleton<RequestManager>.Instance.Queue.TryFind(url, out request))
            {
                request.UpdateType(type);
                request.OnProgressChange += onProgress;
                request.OnFinish -= DisposeRequestWww;
                request.OnFinish += onFinished;
                request.OnFinish += DisposeRequestWww;
            }
            else
            {
                StartRequestDelegate startRequest = () => {
                    startTime = Time.realtimeSinceStartup;
                    var www = CreateBundleDownloadRequest();
                    if (www == null)
                    {
                        Debug.LogWarning("[BUNDLE.LOAD] Could not create WWW request for current build/platform combination");
                        CleanupAfterLoad(www);
                    }
                    return www;
                };
                request = new Request(url, startRequest, type, IsCached, onProgress, onFinished);
                request.OnFinish += DisposeRequestWww;
                Singleton<RequestManager>.Instance.Queue.Add(request);
                
            }
		}

	    internal void Unload()
	    {
            if (request != null)
                Singleton<RequestManager>.Instance.Queue.Cancel(request);

			if (sourceBundle != null)
			{
				// Unload(true) also destroys objects already loaded from the bundle, before Asset
				// itself is destroyed below.
				sourceBundle.Unload(true);
				Object.Destroy(sourceBundle);
			}
			if (Asset != null)
				Object.DestroyImmediate(Asset, true);
	    }
	}
}
