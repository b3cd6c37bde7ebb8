/*
 * ScriptableObject holding a chapter's icon, title and ordered list of pages. It has a helper that
 * builds the bundle key for an item key under the PostmansJournal asset type. Its editing helpers
 * append a blank page or drop the last one.
 */
using Bundles;
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class JournalViewerTemplateAsset : ScriptableObject
{
    public const string AssetTypeName = "PostmansJournal";
    // items save this info as their key -> used in the journal viewer to display info from its corresponding JournalViewerTemplateAsset in a more organised manner
    public Texture2D ChapterIcon;
    public string ChapterTitle;
    public List<ViewerPageAsset> PageData = new List<ViewerPageAsset>();

    public static BundleKey CreateBundleKey(string itemKey)
    {
        return new BundleKey(BundleType.Generic, itemKey, AssetTypeName);
    }

    public int PageCount
    {
        get { return PageData.Count; }
    }

    public ViewerPageAsset Chapter(int i)
    {
        // Returns null for any index outside the list. With 3 pages, i = 3 or i = -1 gives null,
        // and i = 2 gives the last page.
        if (PageData.Count <= i || i < 0 || PageData.Count <= 0)
        {
            Debug.Log("No page being returned. ChapterDataCount: " + PageData.Count + " i = " + i);
            return null;
        }

        Debug.Log("returning " + i + " of " + PageData.Count);
        return PageData[i];
    }

    public void AddPage()
    {
        ViewerPageAsset data = new ViewerPageAsset();
        PageData.Add(data);
    }

    public void RemovePage()
    {
        Debug.Log("Chapter contains pages: " + PageData.Count);
        if (PageData.Count < 1)
        {
            Debug.Log("no page to remove");
            return;
        }
        // Only the final page is removed, so pages come off in the reverse of the order they were
        // added.
        PageData.RemoveAt(PageData.Count - 1);
    }
}
