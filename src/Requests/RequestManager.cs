/*
 * Keeps one persistent object that owns the request queue, the user transaction stack and a UI
 * controller created from a prefab. Unity's Update ticks the queue and then the stack once per
 * frame. A separate coroutine polls about once a second and shows or hides a network issues
 * message. Whether the message shows depends on the network flag of this manager, the queue or the
 * stack, together with the game's connection status and whether another notification panel is
 * open.
 */
using System.Collections;
using UnityEngine;

namespace Requests
{
    /// <summary>
    /// Manages all requests and keeps track of their priorities.
    /// </summary>
    public class RequestManager : Singleton<RequestManager>
    {
        private RequestUIController uiController;
        private RequestQueue requestQueue;
        private UpdateUserTransactionStack transactionStack;

        public IRequestQueue Queue { get { return this.requestQueue; } }
        public UpdateUserTransactionStack UserTransactionStack { get { return this.transactionStack; } }
        public bool IsExperiencingNetworkIssues { get; set; }

        #region Unity lifecycle

        /// <summary>
        /// Use this for initialization
        /// </summary>
        private void Awake()
        {
            // Keeps the manager, and with it the queue and stack it owns, alive across scene
            // loads.
            DontDestroyOnLoad(this.gameObject);

            // The prefab must carry a RequestUIController, since the message methods below call it
            // without a null check.
            GameObject go = Instantiate(Resources.Load("Prefabs/UI (request)")) as GameObject;
            this.uiController = go.GetComponent<RequestUIController>();

            this.requestQueue = new RequestQueue();
            this.transactionStack = new UpdateUserTransactionStack();

            // Runs for the manager's whole lifetime, because its loop never exits.
            StartCoroutine(UpdateNetworkIssuesCoroutine());
        }

        /// <summary>
        /// Update is called once per frame by Unity.
        /// </summary>
        private void Update()
        {
            // The queue is ticked before the stack; the network flag of each is read later by the
            // once-a-second check.
            this.requestQueue.Update();
            this.transactionStack.Update();
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Checks whether has network issues.
        /// </summary>
        /// <returns><c>true</c>, if whether has network issues was checked, <c>false</c> otherwise.</returns>
        private bool CheckWhetherHasNetworkIssues()
        {
            // Any one of the three flags is enough, but it only counts while the game is
            // disconnected, connecting or failed to connect. In any other status, or while a
            // notification or confirmation panel is showing, the result is false.
            if (this.IsExperiencingNetworkIssues || this.requestQueue.IsExperiencingNetworkIssues || this.transactionStack.IsExperiencingNetworkIssues)
            {
                switch (GameCore.Instance.Status)
                {
                    case GameStatus.Disconnected:
                    case GameStatus.Connecting:
                    case GameStatus.FailedToConnect:
                        {
                            return !UIGamePanelManager.Instance.IsNotificationOrConfirmationPanelShowing();
                        }
                }
            }

            return false;
        }

        /// <summary>
        /// Updates the network issues coroutine.
        /// </summary>
        /// <returns>The network issues coroutine.</returns>
        private IEnumerator UpdateNetworkIssuesCoroutine()
        {
            bool prevHasIssues = false;
            while (true)
            {
                bool hasIssues = this.CheckWhetherHasNetworkIssues();
                // Only a change between two checks calls the UI, so the message is shown once when
                // issues begin and hidden once when they end, not every second.
                if (prevHasIssues != hasIssues)
                {
                    if (hasIssues)
                    {
                        this.uiController.ShowNetworkMessage("Please standby, experiencing network issues");
                    }
                    else
                    {
                        this.uiController.HideNetworkMessage("Please standby, experiencing network issues");
                    }
                }
                prevHasIssues = hasIssues;

                // The check runs about once per second of scaled game time, so a change can take
                // up to that long to appear.
                yield return new WaitForSeconds(1.0f);
            }
        }

        /// <summary>
        /// Shows the busy message.
        /// </summary>
        /// <param name="show">If set to <c>true</c> show.</param>
        public void ShowBusyMessage(bool show)
        {
            if (show)
            {
                // Uses text separate from the network issues message, and like it passes the same
                // string to both show and hide.
                this.uiController.ShowNetworkMessage("Event in progress, please stay in room");
            }
            else
            {
                this.uiController.HideNetworkMessage("Event in progress, please stay in room");
            }
        }
        #endregion
    }
}
