/*
 * Schedules requests by priority and drives each active one by stepping its coroutine by hand once
 * per frame. A request moves from unstarted to active when its priority is at or above the queue's
 * current level and that level has a free slot. It leaves when its coroutine ends or when it is
 * cancelled, and it may go back to unstarted if its cancel mode asks for a restart. The current
 * level follows the highest priority among active and unstarted requests, and raising it cancels
 * cancellable active requests below it. Cancel calls only mark a request, and Update carries the
 * cancellation out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Requests
{
    internal class RequestQueue : IRequestQueue
    {
        #region Fields
        /// <summary>
        /// The level a request must reach to be started; active requests below it may be cancelled
        /// by ChangePriority.
        /// </summary>
        private RequestPriority currentPriority;

        /// <summary>
        /// Ordered from the largest enum value down, so scans see higher priorities first;
        /// comparisons here treat a larger value as a higher priority.
        /// </summary>
        private readonly IEnumerable<RequestPriority> allPriorities;
        private readonly RequestPriority lowestPriority;

        /// <summary>
        /// Keyed by Id, it holds every request that is unstarted, active or waiting to restart. It
        /// is what rejects duplicate Ids and what TryFind searches.
        /// </summary>
        private Dictionary<string, Request> allRequests;
        /// <summary>
        /// Per-level count of active requests, used to enforce slot limits; only the full recount
        /// in RefreshActiveCounts ever lowers it.
        /// </summary>
        private Dictionary<RequestPriority, int> activeRequestCounts;

        private List<Request> unstartedRequests;
        private List<Request> activeRequests;
        private List<Request> cancellingRequests;
        /// <summary>
        /// The starting, cancelled and finished lists collect changes during a loop, so the
        /// enumerated list is altered only after the loop ends; each is cleared after use.
        /// </summary>
        private List<Request> startingRequests;
        private List<Request> cancelledRequests;
        private List<Request> finishedRequests;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="Requests.RequestQueue"/> class.
        /// </summary>
        public RequestQueue()
        {
            // Enum.GetValues returns values sorted by their underlying number, so Reverse puts the
            // largest first.
            this.allPriorities = System.Enum.GetValues(typeof(RequestPriority)).Cast<RequestPriority>().Reverse();
            // The smallest value is the level at which no request is held back by priority.
            this.lowestPriority = this.allPriorities.Last();

            this.allRequests = new Dictionary<string, Request>();
            this.activeRequestCounts = new Dictionary<RequestPriority, int>();
            // Every level gets an entry up front, so indexing by any priority always finds one.
            foreach (RequestPriority priority in allPriorities)
            {
                this.activeRequestCounts.Add(priority, 0);
            }

            this.unstartedRequests = new List<Request>();
            this.activeRequests = new List<Request>();
            this.cancellingRequests = new List<Request>();
            this.startingRequests = new List<Request>();
            this.cancelledRequests = new List<Request>();
            this.finishedRequests = new List<Request>();

            // With no requests yet, this only sets the starting level; RefreshPriority lowers it
            // on the first Add or Update.
            this.ChangePriority(RequestPriority.Highest);
        }
        #endregion

        #region IRequestQueue
        /// <summary>
        /// Gets a value indicating whether this instance is busy.
        /// </summary>
        /// <value><c>true</c> if this instance is busy; otherwise, <c>false</c>.</value>
        public bool IsBusy
        {
            get { return this.activeRequests.Count > 0; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is experiencing network issues
        /// </summary>
        /// <value><c>true</c> if this instance is experiencing network issues; otherwise, <c>false</c>.</value>
        public bool IsExperiencingNetworkIssues { get; private set; }

        /// <summary>
        /// Adds the request.
        /// </summary>
        /// <param name="request">Request.</param>
        public void Add(Request request)
        {
            if (request == null)
            {
                return;
            }

            // Ids must be unique while tracked; a second request with the same Id is dropped,
            // never pumped, and its callbacks never fire.
            if (this.allRequests.ContainsKey(request.Id))
            {
                Debug.LogError("[Requests] Duplicate request for " + request.Id + ", you should be using TryFind() and making use of the existing request!");
                return;
            }

            this.allRequests.Add(request.Id, request);
            // New requests go to the front, so among equal priorities with limited slots the
            // newest starts first; restarted requests are appended at the end instead.
            this.unstartedRequests.Insert(0, request);

            // For example, adding a request above the current level raises the level at once,
            // which can cancel lower active requests before the next Update.
            if (this.currentPriority != request.Priority)
            {
                this.RefreshPriority();
            }
        }

        /// <summary>
        /// Cancel the specified request
        /// </summary>
        /// <param name="request">Request.</param>
        public void Cancel(Request request)
        {
            if (request == null || !this.allRequests.ContainsKey(request.Id))
            {
                return;
            }

            // This only marks the request; HandleCancellingRequests stops and removes it on the
            // next Update.
            if (this.cancellingRequests.Contains(request))
            {
                return;
            }

            Debug.Log("[Requests] Cancelling request for " + request.Id);
            this.cancellingRequests.Add(request);
        }

        /// <summary>
        /// Cancel all the requests
        /// </summary>
        /// <param name="onlyUnstarted">If set to <c>true</c> only unstarted will be cancelled.</param>
        public void CancelAll(bool onlyUnstarted = false)
        {
            // Enumerating these lists directly works because Cancel only adds to
            // cancellingRequests.
            foreach (Request request in this.unstartedRequests)
            {
                this.Cancel(request);
            }

            if (onlyUnstarted)
            {
                return;
            }

            foreach (Request request in this.activeRequests)
            {
                this.Cancel(request);
            }
        }

        /// <summary>
        /// Cancels all the requests for the specified type.
        /// </summary>
        /// <param name="type">Type.</param>
        /// <param name="onlyUnstarted">If set to <c>true</c> only unstarted requests of type will be canceled.</param>
        public void CancelAll(RequestType type, bool onlyUnstarted = false)
        {
            foreach (Request request in this.unstartedRequests)
            {
                if (request.Type != type)
                {
                    continue;
                }

                this.Cancel(request);
            }

            if (onlyUnstarted)
            {
                return;
            }

            foreach (Request request in this.activeRequests)
            {
                if (request.Type != type)
                {
                    continue;
                }

                this.Cancel(request);
            }
        }

        /// <summary>
        /// Attempts to find a previous request for the given id, returns the request when found.
        /// </summary>
        /// <returns><c>true</c>, if find was tryed, <c>false</c> otherwise.</returns>
        /// <param name="id">Identifier.</param>
        /// <param name="r">The current request instance.</param>
        public bool TryFind(string id, out Request r)
        {
            // Finished or fully cancelled requests are no longer found, so their Id can be added
            // again.
            return this.allRequests.TryGetValue(id, out r);
        }

        /// <summary>
        /// Traces this instance.
        /// </summary>
        public string Trace()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Request queue priority: {0}\n", currentPriority);

            sb.AppendFormat("   {0} unstarted\n", this.unstartedRequests.Count);
            foreach (RequestPriority currentPriority in allPriorities)
            {
                // Only levels with at least one request are printed.
                RequestPriority priority = currentPriority;
                int count = this.unstartedRequests.Count(r => r.Priority == priority);
                if (count <= 0)
                {
                    continue;
                }

                sb.AppendFormat("      {0}={1}\n", priority, count);
            }

            sb.AppendFormat("   {0} active\n", this.activeRequests.Count);
            foreach (RequestPriority currentPriority in allPriorities)
            {
                RequestPriority priority = currentPriority;
                int count = this.activeRequests.Count(r => r.Priority == priority);
                if (count <= 0)
                {
                    continue;
                }

                sb.AppendFormat("      {0}={1}\n", priority, count);

            }

            return sb.ToString();
        }

        /// <summary>
        /// Updates the specified request queue.
        /// </summary>
        internal void Update()
        {
            // Each frame starts what fits, advances active requests, carries out cancellations and
            // then recounts slots from the active list.
            this.HandleUnstartedRequests();
            this.HandleActiveRequests();
            this.HandleCancellingRequests();
            this.RefreshActiveCounts();

            // At the lowest level no request is filtered or cancelled by priority, so the rescan
            // is skipped; otherwise it lets the level drop once higher requests are gone.
            if (this.currentPriority != this.lowestPriority)
            {
                this.RefreshPriority();
            }
        }
        #endregion

        #region Queue Change Priority

        /// <summary>
        /// Changes the priority and cancel existing requests they aren't priority.
        /// </summary>
        /// <param name="priority">Priority.</param>
        private void ChangePriority(RequestPriority priority)
        {
            this.currentPriority = priority;

            foreach (Request request in this.activeRequests)
            {
                if (request.Priority >= this.currentPriority)
                {
                    continue;
                }

                // CanCancel needs a downloading request, a mode other than NeverCancel and
                // progress under 0.5. For example, a lower request at 0.3 is cancelled, while one
                // at 0.6 keeps running.
                if (!request.CanCancel)
                {
                    continue;
                }

                this.cancellingRequests.Add(request);
            }

            // They are removed from the active list only after the loop, so
            // HandleCancellingRequests then finds nothing to remove from the active list for them.
            if (this.cancellingRequests.Count > 0)
            {
                foreach (Request request in this.cancellingRequests)
                {
                    this.activeRequests.Remove(request);
                }
            }
        }
        #endregion

        #region Queue Handler

        /// <summary>
        /// Handles the unstarted requests.
        /// </summary>
        private void HandleUnstartedRequests()
        {
            if (this.unstartedRequests.Count <= 0)
            {
                return;
            }

            foreach (Request request in this.unstartedRequests)
            {
                RequestPriority priority = request.Priority;
                // A request below the current level waits even when slots are free.
                if (priority < this.currentPriority)
                {
                    continue;
                }

                // A MaxSlots value of 0 or less means the level has no limit.
                if (priority.MaxSlots() > 0 && this.activeRequestCounts[priority] >= priority.MaxSlots())
                {
                    continue;
                }

                this.startingRequests.Add(request);
                // The slot is counted at once, so later requests in this pass see it taken. For
                // example, with 2 slots and 1 active request, only the first of three waiting
                // requests at that level starts.
                this.activeRequestCounts[priority]++;
            }

            if (this.startingRequests.Count > 0)
            {
                foreach (Request request in this.startingRequests)
                {
                    this.unstartedRequests.Remove(request);
                    this.activeRequests.Add(request);
                    request.Start();
                }

                this.startingRequests.Clear();
                this.RefreshPriority();
            }
        }

        /// <summary>
        /// Handles the active requests.
        /// </summary>
        private void HandleActiveRequests()
        {
            // The flag is reset each frame and set again only by an active High or Highest request
            // that reports network issues.
            this.IsExperiencingNetworkIssues = false;

            if (this.activeRequests.Count <= 0)
            {
                return;
            }

            foreach (Request request in this.activeRequests)
            {
                // The queue itself advances each coroutine one step; false means the coroutine has
                // ended, after its finish callback ran.
                if (!request.Coroutine.MoveNext())
                {
                    this.finishedRequests.Add(request);
                }

                bool isHighPriority = request.Priority == RequestPriority.Highest || request.Priority == RequestPriority.High;
                if (request.IsExperiencingNetworkIssues && isHighPriority)
                {
                    this.IsExperiencingNetworkIssues = true;
                }
            }

            if (this.finishedRequests.Count > 0)
            {
                foreach (Request request in this.finishedRequests)
                {
                    // A finished request leaves all tracking, including any pending cancellation.
                    this.activeRequests.Remove(request);
                    this.allRequests.Remove(request.Id);
                    this.cancellingRequests.Remove(request);
                }

                this.finishedRequests.Clear();
                this.RefreshPriority();
            }
        }

        /// <summary>
        /// Handles the canceling requests.
        /// </summary>
        private void HandleCancellingRequests()
        {
            if (this.cancellingRequests.Count <= 0)
            {
                return;
            }

            foreach (Request request in this.cancellingRequests)
            {
                request.Cancel();

                // A request marked through Cancel may still be active or unstarted.
                if (!this.activeRequests.Remove(request))
                {
                    this.unstartedRequests.Remove(request);
                }

                // A restartable request returns to the end of the unstarted list and keeps its Id
                // entry; any other request leaves tracking entirely.
                if (request.CancelMode == RequestCancelMode.CancelAndRestartWhenPriority)
                {
                    this.unstartedRequests.Add(request);
                }
                else
                {
                    this.allRequests.Remove(request.Id);
                }

                this.cancelledRequests.Add(request);
            }

            if (this.cancelledRequests.Count > 0)
            {
                foreach (Request request in this.cancelledRequests)
                {
                    this.cancellingRequests.Remove(request);
                }

                this.cancelledRequests.Clear();
                this.RefreshPriority();
            }
        }
        #endregion

        #region Queue Priority Helper
        /// <summary>
        /// Refreshes the active counts.
        /// </summary>
        private void RefreshActiveCounts()
        {
            bool hasActiveRequest = this.activeRequests.Count > 0;
            foreach (RequestPriority priority in allPriorities)
            {
                // With no active requests, every count is reset to 0.
                this.activeRequestCounts[priority] = hasActiveRequest ? this.activeRequests.Count(r => r.Priority == priority) : 0;
            }
        }

        /// <summary>
        /// Refreshes the priority.
        /// </summary>
        private void RefreshPriority()
        {
            bool priorityFound = false;

            // The first level found among active or unstarted requests becomes current. For
            // example, active requests at one level and an unstarted one at a higher level make
            // the higher level current.
            foreach (RequestPriority priority in allPriorities)
            {
                if (this.activeRequests.Any(r => r.Priority == priority))
                {
                    this.ChangePriority(priority);
                    priorityFound = true;
                    break;
                }

                if (this.unstartedRequests.Any(r => r.Priority == priority))
                {
                    this.ChangePriority(priority);
                    priorityFound = true;
                    break;
                }
            }

            // When both lists are empty, the level falls to the lowest.
            if (!priorityFound)
            {
                this.ChangePriority(this.lowestPriority);
            }
        }
        #endregion
    }
}
