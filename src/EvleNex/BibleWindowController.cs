/*
 * Bible reader window that parses one book from XML in Awake and shows one chapter at a time from
 * the bibleChapterNumbers list. currentBibleChapterIndex indexes that list, and each navigation
 * method changes the index and then redraws, usually through a page-turn coroutine that plays the
 * tween backward, swaps the text and plays it forward. GotoChapter can also wrap a verse range in
 * bold markup after the text is drawn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvleNex
{
	public class BibleWindowController : LearningToolPanel
	{
		[SerializeField] private GameObject parentObject;

		[SerializeField] private TextAsset bibleXml;
		[SerializeField] private UILabel bibleChapterLabel;
		[SerializeField] private UILabel bibleTextLabel;

        [SerializeField] private int[] bibleChapterNumbers;
        [SerializeField] private UIScrollView bibleScrollView;

		[SerializeField] private UIPlayTween pageTweener;

		private bool setUpTweens = false;
		private int currentBibleChapterIndex;
		private BibleBookInfo bibleData;

        protected override ToolType Tool
        {
            get { return ToolType.BibleReader; }
        }

        private void Awake()
		{
			this.currentBibleChapterIndex = 0;

			// With no XML assigned bibleData stays null, and every draw through the index-based
			// display returns early.
			if (bibleXml)
			{
				bibleData = BibleUtility.ParseXMLAndBuildChapter(bibleXml);
			}

			if (bibleScrollView)
            {
                bibleScrollView.ResetPosition();                
            }

			UpdateBibleChapterDisplay();
		}

        void Start()
        {
            panel.depth = 900;
        }

		public void SetChapters(int[] chapters)
		{
			// Replaces the list without resetting the index, so the current index then points into
			// the new array.
			bibleChapterNumbers = chapters;
			UpdateBibleChapterDisplay();
		}

        public override void Show()
        {
            base.Show();
            AR_AudioManager.Instance.PlaySound("SND_UI_RA_ThemeMachine-QuestionIn", this.transform);
            AR_AudioManager.Instance.PlayUIAudio("BibleReaderChangePage", "", false, 0.4f);
        }

        private void UpdateBibleChapterDisplay()
		{
			if (bibleData == null)
			{
				return;
			}

            // Out-of-range indices, including -1, leave the display unchanged.
            if (currentBibleChapterIndex < 0 || currentBibleChapterIndex > bibleChapterNumbers.Length - 1)
            {
                return;
            }

			int chapterNumber = bibleChapterNumbers[currentBibleChapterIndex];
            
            if (bibleChapterLabel)
            {
                bibleChapterLabel.text = string.Format("{0} Chapter {1}", bibleData.bookName, chapterNumber).ToUpper();
            }

            if (bibleScrollView)
            {
                bibleScrollView.ResetPosition();
            }

            if (bibleTextLabel)
            {
                // The chapter number is the dictionary key; a number missing from the parsed book
                // makes the indexer throw KeyNotFoundException.
                bibleTextLabel.text = bibleData.chapters[chapterNumber];
            }

            if (bibleScrollView)
            {
                bibleScrollView.ResetPosition();
            }
        }

        /// <summary>
        /// Draws a chapter number directly, bypassing the index list and range check; bibleData
        /// must be non-null here.
        /// </summary>
        private void UpdateBibleChapterDisplay(int chapter)
        {
            int chapterNumber = chapter;

            if (bibleChapterLabel)
            {
                bibleChapterLabel.text = string.Format("{0} Chapter {1}", bibleData.bookName, chapterNumber).ToUpper();
            }

            if (bibleScrollView)
            {
                bibleScrollView.ResetPosition();
            }

            if (bibleTextLabel)
            {
                bibleTextLabel.text = bibleData.chapters[chapterNumber];
            }

            if (bibleScrollView)
            {
                bibleScrollView.ResetPosition();
            }
        }

		private IEnumerator PlayPageChangeTween()
		{
			if (pageTweener != null)
			{
				// First run only: tweens in the page tween group get a 0.25s duration and their
				// delay cut by 0.5s; setUpTweens stops this from stacking on later calls.
				if (!setUpTweens)
				{
					UIValueTweener[] tweens = GetComponentsInChildren<UIValueTweener>();
					for (int index = 0; index < tweens.Length; index++)
					{
						if (tweens[index].tweenGroup == pageTweener.tweenGroup)
						{
							tweens[index].delay -= 0.5f;
							tweens[index].Duration = 0.25f;
						}
					}
					setUpTweens = true;
				}

				if (bibleTextLabel)
				{
					// Clamped while animating; SetLabelOverflowToResizeHeight switches it back to
					// resizing.
					bibleTextLabel.overflowMethod = UILabel.Overflow.ClampContent;
				}

				this.pageTweener.Play(false);
                AR_AudioManager.Instance.PlayUIAudio("BibleReaderChangePage", "", false, 0.1f);

                // Backward play, a 0.25s wait matching the shortened tweens, the text swap, then
                // forward play.
                yield return new WaitForSeconds(0.25f);

				UpdateBibleChapterDisplay();
				this.pageTweener.Play(true);
            }
            else
            {
                UpdateBibleChapterDisplay();
            }
        }

		public void OnBibleChapterIncreaseButtonPress()
		{
			// The index changes only within bounds, so the buttons do nothing at either end.
			if (currentBibleChapterIndex < bibleChapterNumbers.Length - 1)
			{
				currentBibleChapterIndex++;
	            StartCoroutine(PlayPageChangeTween());
			}

        }

		public void OnBibleChapterDecreaseButtonPress()
		{
	        if (currentBibleChapterIndex > 0)
			{
				currentBibleChapterIndex--;
	            StartCoroutine(PlayPageChangeTween());
			}
		}

		public void OnBibleButtonPress()
		{
			if (parentObject)
			{
				parentObject.SetActive(!parentObject.activeSelf);
			}
		}

		public void GotoChapter(int chapter, int highlightVerseStart = -1, int highlightVerseEnd = -2)
		{
            
			var index = GetChapterIndex(chapter);
			// When a verse is to be highlighted the redraw is immediate, because the tweened path
			// would redraw 0.25s later and overwrite the highlight applied below.
			if(currentBibleChapterIndex != index)
			{
                currentBibleChapterIndex = index;
                if (highlightVerseStart >= 0)
                {
                    UpdateBibleChapterDisplay();
                }
                else
                {
                    StartCoroutine(PlayPageChangeTween());
                }
            }

            // Works on the label's current text; with the default start of -1 nothing is
            // highlighted.
            if (highlightVerseStart >= 0)
            {
                bibleTextLabel.text = HighlightVerse(bibleTextLabel.text, highlightVerseStart.ToString(), highlightVerseEnd.ToString());
            }
            
        }

        private int GetChapterIndex(int chapter)
        {
            // Fixed mapping from eight chapter numbers to positions 0 to 7; any other number logs
            // an error and returns -1, which the index-based display treats as out of range.
            if (chapter == 7)
            {
                return 0;
            }
            if (chapter == 12)
            {
                return 1;
            }
            if (chapter == 13)
            {
                return 2;
            }
            if (chapter == 14)
            {
                return 3;
            }
            if (chapter == 15)
            {
                return 4;
            }
            if (chapter == 16)
            {
                return 5;
            }
            if (chapter == 19)
            {
                return 6;
            }
            if (chapter == 22)
            {
                return 7;
            }

            Debug.LogError("Chapter " + chapter + " unaccounted for.");
            return -1;
        }

        public static string HighlightVerse(string strSource, string strStart, string strEnd)
        {
            Debug.Log(strSource.Contains(strStart));
            Debug.Log(strStart);
            Debug.Log(strSource.Contains(strEnd));
            Debug.Log(strEnd);

            // Both numbers must appear somewhere in the text, otherwise it is returned unchanged.
            if (strSource.Contains(strStart) && strSource.Contains(strEnd))
            {
                int Start, End;
                // Trace: for "1 a 2 b 3 c" with start "2" and end "3", [b] goes before the first
                // "2", the end search begins after it, and [/b] is inserted one character before
                // the found "3", giving "1 a [b]2 b[/b] 3 c".
                Start = strSource.IndexOf(strStart, 0) + strStart.Length;
                strSource = strSource.Insert(Start - strStart.Length, "[b]");
                End = strSource.IndexOf(strEnd, Start);
                strSource = strSource.Insert(End - 1, "[/b]");

                return strSource;
            }            
            return strSource;
        }

		public void GoToFirstChapter()
		{
			if (currentBibleChapterIndex != 0)
			{
				currentBibleChapterIndex = 0;
                StartCoroutine(PlayPageChangeTween());
			}			
		}

		public void GoToLastChapter()
		{
			if(currentBibleChapterIndex != bibleChapterNumbers.Length -1)
			{
				currentBibleChapterIndex = bibleChapterNumbers.Length -1;
                StartCoroutine(PlayPageChangeTween());
			}
		}

		public void SetLabelOverflowToResizeHeight()
		{
			// Only applied once the label has a height above 10, after which its collider is
			// resized to the text.
			if (bibleTextLabel && bibleTextLabel.height > 10)
			{
				bibleTextLabel.overflowMethod = UILabel.Overflow.ResizeHeight;
				bibleTextLabel.ResizeCollider();
			}
		}
    }
}
