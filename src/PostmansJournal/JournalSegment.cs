/*
 * Plain data holder linking a journal position (chapter, section, page) to a user item. The
 * constructor sets only those four fields. The template asset, texture and title stay null until
 * assigned.
 */
using Item;
using UnityEngine;

namespace PostmansJournal
{
    public class JournalSegment
    {
        public UIJournalViewer.Episode Chapter;
        public UIJournalViewer.Section Section;
        public UIJournalViewer.Page Page;
        public UserItem Item;
        public JournalViewerTemplateAsset TemplateAsset;
        public Texture2D Texture;
        public string Title;

        /// <summary>
        /// The page argument comes before the section argument here, unlike the field order.
        /// </summary>
        public JournalSegment(UIJournalViewer.Episode chapter, UIJournalViewer.Page part, UIJournalViewer.Section shard, UserItem item)
        {
            Chapter = chapter;
            Section = shard;
            Page = part;
            Item = item;
        }
    }
}
