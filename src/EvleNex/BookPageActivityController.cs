/*
 * Shows one activity's RP reward and completion state on a book page, and lets the player start
 * the activity or redeem a code for it. Show stores the activity. A successful redeem marks it
 * complete through Overwatch and then disables the start buttons.
 */
using UnityEngine;

namespace EvleNex
{
    public class BookPageActivityController : MonoBehaviour
    {
        [SerializeField]
        private GameObject parentObj;

        [SerializeField]
        private UILabel rpRewardLabel;

        [SerializeField]
        private GameObject completeParentObj;

        [SerializeField]
        private UIButton[] startActivityButtons;

        [SerializeField]
        private RedeemCodeButton redeemCode;

        private ActivityData data;

        private void Awake()
        {
            if (redeemCode)
            {
                // Registered once in Awake; the callback reads data when it runs, so it completes
                // whichever activity Show last accepted.
                redeemCode.OnInitialise(() =>
                {
                    Overwatch.instance.CompleteActivity(data, () => 
                    {
                        SetComplete(true);
                    });
                });
            }
        }

        public void Show(ActivityData d)
        {
            // Null input leaves the previously shown activity and its state in place.
            if (d == null || d.ActivityDefinition == null)
            {
                return;
            }
            
            data = d;

            if(rpRewardLabel)
            {
                // With a reward of 50 this reads "50 RP".
                rpRewardLabel.text = data.ActivityDefinition.Rewards.RP + " RP";
            }
            
            if(parentObj)
            {
                parentObj.SetActive(true);
            }

            // An activity with no user record counts as complete, so its start buttons are
            // disabled.
            SetComplete(d.UserActivity == null || d.UserActivity.IsComplete);
        }

        /// <summary>
        /// Complete disables every start button and shows the complete marker; not complete does
        /// the opposite.
        /// </summary>
        private void SetComplete(bool complete)
        {
            if(startActivityButtons != null)
            {
                foreach(var b in startActivityButtons)
                {
                    b.isEnabled = !complete;
                }
            }

            if(completeParentObj)
            {
                completeParentObj.SetActive(complete);
            }
        }

        /// <summary>
        /// Sends the stored activity to Overwatch; this is null if Show has never accepted one.
        /// </summary>
        public void ChangeActivity()
        {
            Overwatch.instance.ChangeActivity(data);
        }
    }
}
