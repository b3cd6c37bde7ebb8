/*
 * Builds a row of chapter buttons and keeps one of them selected. Each added chapter gets a button
 * placed one gap further along x. Selecting a chapter, by a button press or through SelectChapter,
 * swaps which button is disabled and asks Overwatch to load that chapter.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvleNex
{
    public class ChapterSelectionController : MonoBehaviour
    {
        [SerializeField]
        private GameObject chapterParent;

        [SerializeField]
        private ChapterButtonController chapterSelectorPrefab;

        [SerializeField]
        private float gapBetweenSelectors = 450f;

        private ChapterDefinition selectedChapter;

        /// <summary>
        /// Keyed by chapter Key, so there is at most one button per key.
        /// </summary>
        private Dictionary<string, ChapterButtonController> chapterButtons;

        private int NumChapters { get { return chapterButtons.Count; } }

        private void Awake()
        {
            chapterButtons = new Dictionary<string, ChapterButtonController>();
        }

        public void AddChapterButton(ChapterDefinition chapter)
        {
            if(chapter == null || !chapterSelectorPrefab)
            {
                return;
            }

            if(chapterButtons.ContainsKey(chapter.Key))
            {
                return;
            }

            var button = Instantiate(chapterSelectorPrefab) as ChapterButtonController;

            if(!button)
            {
                return;
            }

            button.Initialize(chapter, OnChapterSelect);

            // Setting transform.parent keeps the world scale, so the prefab's local scale is saved
            // here and restored after reparenting.
            var scale = button.transform.localScale;

            button.transform.parent = chapterParent.transform;
            // Placed by the count before this add: with the default gap, the third button goes at
            // x = 2 * 450 = 900.
            button.transform.localPosition = new Vector3(NumChapters * gapBetweenSelectors, 0, 0);
            button.transform.localRotation = Quaternion.identity;
            button.transform.localScale = scale;

            chapterButtons.Add(chapter.Key, button);
        }

        public void SelectChapter(ChapterDefinition chapter)
        {
            if(chapter == null)
            {
                return;
            }

            OnChapterSelect(chapter);
        }

        private void OnChapterSelect(ChapterDefinition chapter)
        {
            // Compares chapter references, so selecting the same chapter again does nothing, while
            // a different object with the same Key counts as a new selection.
            if(selectedChapter == chapter || chapter == null)
            {
                return;
            }

            if(!chapterButtons.ContainsKey(chapter.Key))
            {
                Debug.LogError("[RES.BRIDGE] Could not switch to chapter " + chapter.Key + ", not being controlled by this controller");
                return;
            }

            if(selectedChapter != null)
            {
                var currentButton = chapterButtons[selectedChapter.Key];

                if(currentButton)
                {
                    currentButton.SetSelected(false);
                }
            }

            var newButton = chapterButtons[chapter.Key];

            if(newButton)
            {
                newButton.SetSelected(true);
            }

            // selectedChapter is updated only after LoadChapter has been called.
            Overwatch.instance.LoadChapter(chapter, false);

            selectedChapter = chapter;
        }
    }
}
