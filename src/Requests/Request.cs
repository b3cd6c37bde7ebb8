using System.Collections;
using UnityEngine;

namespace Requests
{
    /// <summary>
    /// Delegate for a bundle request.
    /// </summary>
    public delegate WWW StartRequestDelegate();

    /// <summary>
    /// Encapsulates a single request.
    /// </summary>
    public class Request
    {
        /// <summary>
        /// Non-cached downloads retry after 20 s with no progress change and report network issues
        /// after 12 s, so the warning starts 8 s before a retry.
        /// </summary>
        private const float TimeoutWithNoProgress = 20.0f;
        private const float NetworkIssuesTimeoutWithNoProgress = 12.0f;
        private const float DelayBeforeRestart = 0.25f;
        /// <summary>
        /// Active requests can be cancelled for priority only below half progress; e.g. 0.49 can,
        /// 0.5 cannot.
        /// </summary>
        private const float ProgressCancelThreshold = 0.5f;

        private readonly StartRequestDelegate onStart;
        /// <summary>
        /// Cached requests always get Cached priority and never time out or report network issues.
        /// </summary>
        private readonly bool isCached;
        private IEnumerator coroutine;

        /// <summary>
        /// Initializes a new instance of the <see cref="Requests.Request"/> class.
        /// </summary>
        /// <param name="id">Identifier.</param>
        /// <param name="onStart">On start.</param>
        /// <param name="type">Type.</param>
        /// <param name="onProgressChange">On progress change.</param>
        /// <param name="onFinish">On finish.</param>
        public Request(string id, StartRequestDelegate onStart, RequestType type, bool isCached, System.Action<Request> onProgressChange = null, System.Action<Request> onFinish = null)
        {
            this.Id = id;

            if (onStart == null)
            {
                throw new System.ArgumentNullException();
            }
            this.onStart = onStart;

            this.OnProgressChange += onProgressChange;
            this.OnFinish += onFinish;

            this.isCached = isCached;

            this.WWW = null;
            this.IsOk = true;
            this.IsDownloading = false;
            this.UpdateType(type);
        }

        #region Properties

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Id { get; private set; }

        /// <summary>
        /// Gets or sets the on progress change.
        /// </summary>
        /// <value>The on progress change.</value>
        public System.Action<Request> OnProgressChange { get; set; }

        /// <summary>
        /// Gets or sets the on finish.
        /// </summary>
        /// <value>The on finish.</value>
        public System.Action<Request> OnFinish { get; set; }

        /// <summary>
        /// Gets the www.
        /// </summary>
        /// <value>The www.</value>
        public WWW WWW { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this request is ok
        /// </summary>
        /// <value><c>true</c> if this instance is ok; otherwise, <c>false</c>.</value>
        public bool IsOk { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this request is downloading.
        /// </summary>
        /// <value><c>true</c> if this instance is downloading; otherwise, <c>false</c>.</value>
        public bool IsDownloading { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this request is experiencing network issues
        /// </summary>
        /// <value><c>true</c> if this instance is experiencing network issues; otherwise, <c>false</c>.</value>
        public bool IsExperiencingNetworkIssues { get; private set; }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public RequestType Type { get; private set; }

        /// <summary>
        /// Gets the priority.
        /// </summary>
        /// <value>The priority.</value>
        public RequestPriority Priority { get; private set; }

        /// <summary>
        /// Gets the cancel mode.
        /// </summary>
        /// <value>The cancel mode.</value>
        public RequestCancelMode CancelMode { get; private set; }

        /// <summary>
        /// Gets the bundle decompression thread priority
        /// </summary>
        /// <value>The bundle decompression thread priority.</value>
        public ThreadPriority BundleDecompressionThreadPriority { get; private set; }

        /// <summary>
        /// Gets the coroutine.
        /// </summary>
        /// <value>The coroutine.</value>
        public IEnumerator Coroutine
        {
            get
            {
                if (this.coroutine == null)
                {
                    // Created once and reused, so a request restarted after cancellation resumes
                    // the same iterator and its retry count instead of beginning again.
                    this.coroutine = SendCoroutine();
                }

                return this.coroutine;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Requests.Request"/> can cancel.
        /// </summary>
        /// <value><c>true</c> if can cancel; otherwise, <c>false</c>.</value>
        public bool CanCancel
        {
            get
            {
                // IsDownloading is only set by Start, which opens a WWW at once, so WWW is
                // non-null whenever progress is read here.
                return 
                     this.IsDownloading
                    && this.CancelMode != RequestCancelMode.NeverCancel
                    && this.WWW.progress < Request.ProgressCancelThreshold;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Start the request.
        /// </summary>
        public void Start()
        {
            if (this.IsDownloading)
            {
                return;
            }

            this.IsDownloading = true;
            this.OpenRequest();
        }

        /// <summary>
        /// Cancel the request
        /// </summary>
        public void Cancel()
        {
            if (!this.IsDownloading)
            {
                return;
            }

            this.IsDownloading = false;

            if (this.WWW != null)
            {
                this.WWW.Dispose(); // Note: This will also dispose AssetBundle objects
                this.WWW = null;
            }
        }

        /// <summary>
        /// Updates the type.
        /// </summary>
        /// <param name="type">Type.</param>
        public void UpdateType(RequestType type)
        {
            this.Type = type;
            // Cached requests take Highest priority whatever the type; calling UpdateType later
            // recomputes priority, cancel mode and thread priority together.
            this.Priority = this.isCached ? RequestPriority.Highest : type.ToPriorityLevel();
            this.CancelMode = type.ToCancelMode();
            this.BundleDecompressionThreadPriority = type.ToBundleDecompressionThreadPriority();
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Send this instance.
        /// </summary>
        private IEnumerator SendCoroutine()
        {
            // for each retry attempt, attempt to set up the connection, if it fails and we have more retries, then retry again
            for (int retryAttemptIndex = 0; retryAttemptIndex < this.Priority.NumRetryAttempts(this.Type) + 1; retryAttemptIndex++)
            {
                // wait until the www has been set
                while (this.WWW == null)
                {
                    // Attempts total NumRetryAttempts + 1, e.g. 2 retries allow 3 downloads; each
                    // attempt waits here until a WWW exists.
                    yield return null;
                }

                string url = this.WWW.url;
                // Real time is used so stalls are measured even when Time.timeScale is 0.
                float lastTimeOnProgressChange = Time.realtimeSinceStartup;
                float lastProgress = 0.0f;
                bool hasTimedOut = false;

                while (true)
                {
                    // OnProgressChange may only get called once per connection otherwise - WWW won't get updated every frame (on OSX at least)
                    if (!Mathf.Approximately(lastProgress, this.WWW.progress))
                    {
                        if (this.OnProgressChange != null)
                        {
                            this.OnProgressChange(this);
                        }

                        lastTimeOnProgressChange = Time.realtimeSinceStartup;
                        lastProgress = this.WWW.progress;
                    }

                    yield return null;

                    // After the yield WWW may be null because Cancel ran; that ends the attempt
                    // without a retry and IsOk becomes false.
                    if (this.WWW == null || this.WWW.isDone)
                    {
                        break;
                    }

                    if (!this.isCached)
                    {
                        float timeSinceProgress = Time.realtimeSinceStartup - lastTimeOnProgressChange;
                        // Every retry attempt reports network issues for its whole run; e.g.
                        // progress stuck from t=100 s flags issues at 112 s and times out at 120
                        // s.
                        this.IsExperiencingNetworkIssues = retryAttemptIndex > 0 || timeSinceProgress >= Request.NetworkIssuesTimeoutWithNoProgress;
                        hasTimedOut = timeSinceProgress >= Request.TimeoutWithNoProgress;
                        if (hasTimedOut)
                        {
                            break;
                        }
                    }
                }

                // retry
                if (hasTimedOut)
                {
                    Log.TrackInfo("Requests", "Download timeout, request= " + this.Id + ", will soon begin retry attempt=" + (retryAttemptIndex + 1));
                    // When RequestQueue drives this with MoveNext, Unity does not honour the
                    // yielded WaitForSeconds; the next frame resumes straight away.
                    yield return new WaitForSeconds(2.0f);
                    // The new WWW from onStart replaces the stalled one; after the last attempt
                    // times out the loop ends with this fresh, unfinished WWW, so IsOk is normally
                    // false.
                    this.OpenRequest();
                }
                else
                {
                    // Only a timeout retries; completion, an error or a cancellation ends the
                    // loop.
                    break;
                }
            }

            this.IsOk = this.WWW != null && this.WWW.isDone && string.IsNullOrEmpty(this.WWW.error);

            // fake a final progress completion to absolutely ensure we are set to 100%
            if (this.IsOk && this.OnProgressChange != null)
            {
                this.OnProgressChange(this);
            }

            if (this.OnFinish != null)
            {
                // OnFinish runs on success and failure alike, so handlers must check IsOk.
                this.OnFinish(this);
            }
        }

        /// <summary>
        /// Opens the request.
        /// </summary>
        private void OpenRequest()
        {
            this.WWW = this.onStart();
            // Set on every open, including retries, from the type chosen in UpdateType.
            this.WWW.threadPriority = this.BundleDecompressionThreadPriority;
        }
        #endregion
    }
}
