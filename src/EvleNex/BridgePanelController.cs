/*
 * A game panel that owns a separate UI root, which it activates in Initialize and deactivates in
 * Hide, and that forwards activity lists to its activity selection.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvleNex
{
    public class BridgePanelController : UIGamePanel
    {
        [SerializeField]
        private ChapterSelectionController chapterSelection;

        [SerializeField]
        private ActivitySelectionController activitySelection;

        [SerializeField]
        private BookChapterSelectorController bookChapterSelectorController;

        public BibleWindowController bibleWindowController;

        private GameObject norbelixUIParent;

        public override void Hide()
        {
            if(norbelixUIParent)
            {
                norbelixUIParent.SetActive(false);
            }

            base.Hide();
        }

        /// <summary>
        /// Stores and shows the UI root, then starts loading the book's chapter data.
        /// </summary>
        public void Initialize(GameObject norbelixUIParent)
        {
            this.norbelixUIParent = norbelixUIParent;
            if(this.norbelixUIParent)
            {
                this.norbelixUIParent.SetActive(true);
            }

            if (bookChapterSelectorController)
            {
                bookChapterSelectorController.Initialise();
            }
        }

        /// <summary>
        /// Does nothing when there is no activity selection or the list is null.
        /// </summary>
        public void ShowActivities(IEnumerable<ActivityData> activities)
        {
            if(!activitySelection || activities == null)
            {
                return;
            }

            activitySelection.ShowActivities(activities);
        }

        public void OnExitButtonPress()
        {
        }
    }
}
