namespace Requests
{
    using UnityEngine;

    using Transition;

    /// <summary>
    /// Survives scene loads and shows one network notice at a time.
    /// </summary>
    public class RequestUIController : MonoBehaviour
    {
        [SerializeField]
        private TweenAlpha networkIssuesFadeTween;
        [SerializeField]
        private GameObject networkIssuesParent;

        [SerializeField]
        private UILabel messgeLabel;

        [SerializeField]
        private Camera cam;

        private bool wasTransitioning;
        /// <summary>
        /// This starts true so that the HideNetworkMessage call in Awake gets past its guard and
        /// plays the fade in reverse, which leaves the notice hidden at startup.
        /// </summary>
        private bool isShowingMessage = true;

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);

            this.HideNetworkMessage();
        }

        private void Update()
        {
            bool isTransitioning = TransitionManager.IsTransitioning;
            // The camera depth is written only when the transition state flips, not on every
            // frame.
            if (wasTransitioning == isTransitioning)
            {
                return;
            }

            /* 
             * These values are arbitrary - the overall intent is to make sure this cameras
             * rendering always stays above or below the ScreenFadeCamera.
             * If you update these values, check with the VFX team as they may be relying on the current values.
             */
            this.cam.depth = isTransitioning ? 100 : -1;
            this.wasTransitioning = isTransitioning;
        }

        public void ShowNetworkMessage(string message)
        {
            // A new message that arrives while another is shown is dropped, not queued, and the
            // label keeps the first text.
            if (isShowingMessage || string.IsNullOrEmpty(message))
            {
                return;
            }

            Log.TrackInfo("Requests", "Showing network message=" + message);
            this.messgeLabel.text = message;
            this.networkIssuesFadeTween.PlayForward();
            this.isShowingMessage = true;
        }

        public void HideNetworkMessage(string message = null)
        {
            // With a message, this hides only if it matches the shown text, so one caller cannot
            // hide another's notice. Passing null hides whatever is shown.
            if (!isShowingMessage || (message != null && message != this.messgeLabel.text))
            {
                // Nothing being shown or the message being shown is a different one
                return;
            }

            Log.TrackInfo("Requests", "Hiding network message=" + message);
            this.networkIssuesFadeTween.PlayReverse();
            this.isShowingMessage = false;
        }
    }
}
