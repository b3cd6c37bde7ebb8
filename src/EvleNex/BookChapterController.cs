/*
 * Shows a book of pages and moves between them by page id. Awake hides the book and every page,
 * then opens page 0, or the first listed page if no page has id 0. Show opens the book and hands
 * the chapter data to every page. The previous and next buttons step through the list order and
 * stop at either end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvleNex
{
    public class BookChapterController : MonoBehaviour
    {
        [SerializeField]
        private GameObject parentObj;

        [SerializeField]
        private List<BookPageRef> pages;

        /// <summary>
        /// The page currently shown; null only until the first ChangePage finds a page.
        /// </summary>
        private BookPageRef currentPage;

        private void Awake()
        {
            Hide();

            foreach (var p in pages)
            {
                p.controller.Show(false);
            }

            ChangePage(0);
        }

        public void Show(IEnumerable<ChapterData> chapters)
        {
            if (parentObj)
            {
                parentObj.SetActive(true);
            }

            foreach (var p in pages)
            {
                p.controller.UpdateActivities(chapters);
            }
        }

        private void Hide()
        {
            if(parentObj)
            {
                parentObj.SetActive(false);
            }
        }

        private void ChangePage(int pageNum)
        {
            // The current page is hidden before the lookup, so a request for the same id hides it
            // and then shows it again.
            if(currentPage != null)
            {
                currentPage.controller.Show(false);
            }

            if(pages.Count <= 0)
            {
                return;
            }

            // Matches on id, not list position; with duplicate ids the first listed page wins.
            var newPage = pages.Find(p => p.id == pageNum);

            if(newPage == null)
            {
                if(currentPage != null)
                {
                    return;
                }
                else
                {
                    newPage = pages[0];
                }
            }

            currentPage = newPage;

            if(currentPage != null)
            {
                currentPage.controller.Show(true);
            }
        }

        /// <summary>
        /// Works by list position and clamps at the ends: with ids [0, 1, 2] and page 2 open,
        /// forward gives index 3, clamped to 2, so id 2 again. With no current page it returns the
        /// first id, or -1 for an empty list.
        /// </summary>
        private int GetNextPageId(bool forward)
        {
            if(currentPage == null)
            {
                return pages.Count <= 0 ? -1 : pages[0].id;
            }

            var index = pages.IndexOf(currentPage);

            index += forward ? 1 : -1;

            if (index < 0)
            {
                index = 0;
            }
            else if (index >= pages.Count)
            {
                index = pages.Count - 1;
            }

            return pages[index].id;
        }

        public void OnPrevButtonPress()
        {
            ChangePage(GetNextPageId(false));
        }

        public void OnNextButtonPress()
        {
            ChangePage(GetNextPageId(true));
        }

        /// <summary>
        /// Hides only the book's parent; the current page stays active beneath it for the next
        /// Show.
        /// </summary>
        public void OnClosePress()
        {
            Hide();
        }

        [Serializable]
        private class BookPageRef
        {
            public int id;

            public BookPageController controller;
        }
    }
}
