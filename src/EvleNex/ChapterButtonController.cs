/*
 * A button for one chapter that shows the chapter's name and calls back with the chapter when
 * pressed; ChapterSelectionController disables the selected one.
 */
using System;
using UnityEngine;

namespace EvleNex
{
    public class ChapterButtonController : MonoBehaviour
    {
        [SerializeField]
        private UILabel titleLabel;

        [SerializeField]
        private UIButton button;

        private ChapterDefinition chapter;

        private Action<ChapterDefinition> onSelect;

        public ChapterDefinition Chapter
        {
            get { return chapter; }
        }

        /// <summary>
        /// A null chapter is ignored, leaving any earlier chapter and callback in place.
        /// </summary>
        public void Initialize(ChapterDefinition chapter, Action<ChapterDefinition> onSelect)
        {
            if(chapter == null)
            {
                return;
            }

            this.chapter = chapter;
            this.onSelect = onSelect;

            if (titleLabel)
            {
                titleLabel.text = chapter.DisplayableName;
            }
        }

        /// <summary>
        /// Selected means disabled, so the chosen chapter's button can't be pressed again.
        /// </summary>
        public void SetSelected(bool selected)
        {
            if(!button)
            {
                return;
            }

            button.isEnabled = !selected;
        }

        public void OnChapterButtonPress()
        {
            if(onSelect != null)
            {
                onSelect(chapter);
            }
        }
    }
}
