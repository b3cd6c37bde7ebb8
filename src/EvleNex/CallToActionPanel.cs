/*
 * A learning tool panel that shows one call-to-action template at a time and turns between them
 * with a page animation. Start raises the panel's depth and builds the first page after a short
 * delay. The increase and decrease buttons move currentIndex within the template list and start
 * PlayPageChangeTween. That coroutine clears the old page, plays the page tween backwards, waits,
 * builds the new page and plays the tween forwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvleNex
{
    public class CallToActionPanel : LearningToolPanel
    {
        [SerializeField]
        private GameObject parentObject;

        [SerializeField]
        private UILabel ChapterLabel;

        [SerializeField]
        private UIScrollView journalScrollview;

        [SerializeField]
        private UIPlayTween pageTweener;

        [SerializeField]
        private UIAudioTrigger uiAudioTrigger;

        [SerializeField]
        private List<GameObject> CallToActionTemplates;

        [SerializeField]
        private UIPanel ScrollviewPanel;

        /// <summary>
        /// Index into CallToActionTemplates of the page being shown, kept between 0 and Count - 1
        /// by the button handlers.
        /// </summary>
        int currentIndex;


        BibleBookInfo bibleData;

        /// <summary>
        /// Set after the first page change, so the tween timings are shifted only once.
        /// </summary>
        bool setUpTweens = false;

        /// <summary>
        /// The instantiated page; it is destroyed before each new page is added.
        /// </summary>
        GameObject CurrentPanel;

        protected override ToolType Tool
        {
            get { return ToolType.CallToAction; }
        }

        public void OnCloseButtonPress()
        {
            Hide();
        }

        void Awake()
        {
            currentIndex = 0;
            if(journalScrollview)
            {
                journalScrollview.ResetPosition();
            }
        }

        void Start()
        {
            panel.depth = 900;
            // The first page is built 0.56 seconds after Start rather than in Start itself.
            Invoke("UpdateCallToAction", 0.56f);
        }

        /// <summary>
        /// Replaces the current page with a fresh copy of the template at currentIndex, and resets
        /// the scroll view before and after the add.
        /// </summary>
        void UpdateCallToAction()
        {
            Debug.Log("current index " + currentIndex);
            NGUITools.Destroy(CurrentPanel);
            if(journalScrollview)
            {
                journalScrollview.ResetPosition();
            }
            CurrentPanel = NGUITools.AddChild(parentObject, CallToActionTemplates[currentIndex]);
            if(journalScrollview)
            {
                journalScrollview.ResetPosition();
            }
            if(ChapterLabel)
            {
                ChapterLabel.text = this.GetChapterHeaderForCurrentPageset();
            }
        }

        IEnumerator PlayPageChangeTween()
        {
            if (pageTweener != null)
            {
                RemoveCurrentJournalPage();
                if (!setUpTweens)
                {
                    UIValueTweener[] tweens = GetComponentsInChildren<UIValueTweener>();
                    for (int i = 0; i < tweens.Length; i++)
                    {
                        if (tweens[i].tweenGroup == pageTweener.tweenGroup)
                        {
                            // Each tween in the page tween's group starts 0.5 seconds sooner and
                            // lasts 0.25 seconds; a delay of 0.75 becomes 0.25.
                            tweens[i].delay -= 0.5f;
                            tweens[i].Duration = 0.25f;
                        }
                    }
                    setUpTweens = true;
                }

                pageTweener.Play(false);

                // The new page is built only after this wait, 0.54 seconds after the reverse play
                // starts.
                yield return new WaitForSeconds(0.54f);

                UpdateCallToAction();
                pageTweener.Play(true);

                if (uiAudioTrigger != null)
                {
                    uiAudioTrigger.OnCustomTrigger();
                }
            }
            else
            {
                Debug.Log("Page tweener = null");
                UpdateCallToAction();
            }
        }

        /// <summary>
        /// currentIndex changes before the coroutine starts, so the page built after the wait is
        /// the new one; presses at the last template do nothing.
        /// </summary>
        public void OnBibleChapterIncreaseButtonPress()
        {
            if (currentIndex < CallToActionTemplates.Count - 1)
            {
                currentIndex++;
                StartCoroutine(PlayPageChangeTween());
            }
        }

        public void OnBibleChapterDecreaseButtonPress()
        {
            if (currentIndex > 0)
            {
                currentIndex--;
                StartCoroutine(PlayPageChangeTween());
            }
        }

        private void RemoveCurrentJournalPage()
        {
            if (CurrentPanel != null)
            {
                NGUITools.Destroy(CurrentPanel);
                return;
            }
        }

        /// <summary>
        /// Returns the same header for every page.
        /// </summary>
        private string GetChapterHeaderForCurrentPageset()
        {
            return "Make a Difference in Your World";
        }

        public void EmailButtonPress()
        {
            Debug.Log("So you want to send an email...");
        }
    }
}
