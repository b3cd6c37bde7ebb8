/*
 * Loads chapter data from the server for each configured key, one request at a time, and passes
 * the results to the book when its button is pressed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


namespace EvleNex
{
    public class BookChapterSelectorController : MonoBehaviour
    {
        [SerializeField]
        private GameObject parentObj;

        [SerializeField]
        private UIButton button;

        [SerializeField]
        private BookChapterController book;

        [SerializeField]
        private string[] chapterKeys;

        private List<ChapterData> chapters;

        public void Initialise()
        {
            chapters = new List<ChapterData>();

            StartCoroutine(LoadChaptersCoroutine());
        }

        /// <summary>
        /// The button stays disabled until every key has answered. Each request is polled once per
        /// frame until its callback runs, so chapters arrive in key order, and a callback that
        /// never runs leaves the coroutine waiting.
        /// </summary>
        private IEnumerator LoadChaptersCoroutine()
        {
            if(button)
            {
                button.isEnabled = false;
            }

            chapters.Clear();
            
            foreach(var k in chapterKeys)
            {
                bool waiting = true;
                
                TAExtensionRequestUtility.GetRAChapterData(GameCore.Instance.SmartFox, d =>
                {
                    waiting = false;
                    chapters.Add(d);
                }, k);

                while (waiting)
                {
                    yield return null;
                }
            }

            if(button)
            {
                button.isEnabled = true;
            }
        }

        /// <summary>
        /// Passes whatever has loaded so far; before Initialise the list is null, which
        /// BookPageController.UpdateActivities ignores.
        /// </summary>
        public void OnBookPress()
        {
            if(book)
            {
                book.Show(chapters);
            }
        }
    }
}
