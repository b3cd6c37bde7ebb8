/*
 * Builds a journal browser from the user's postman's page items. SetupJournal sorts the items by
 * key. ConstructPage parses each key into episode, section and page, groups the segments per
 * episode in EpisodeDataSet and creates one chapter book per episode. It then downloads each
 * page's template asset and relabels the chapter when the asset arrives. Clicking a chapter either
 * lists its sections or builds page objects straight from template data, and UpdateFocus tears
 * those layers down again. PartBooks and ReversePart slide neighbouring books aside and back, and
 * Hide releases every segment's bundle.
 */
using System;
using System.Collections.Generic;
using Bundles;
using UnityEngine;
using Item;
using PostmansJournal;

public class UIJournalViewer : UIGamePanel {
    /// <summary>
    /// Member names after None must match the three characters BuildEpisode cuts from an item key,
    /// because Enum.Parse looks them up by name; e.g. "E01" parses to E01.
    /// </summary>
    public enum Episode {
        None,
        E00,
        E01,
        E02,
        E03
    };
    /// <summary>
    /// Names must match the three characters BuildSection cuts from the key.
    /// </summary>
    public enum Section {
        None,
        S01,
        S02,
        S03,
        S04,
        S05
    };
    /// <summary>
    /// Names must match the three characters BuildPage cuts from the key.
    /// </summary>
    public enum Page {
        None,
        P01,
        P02,
        P03,
        P04,
        P05
    };
    
    enum View {
        Quest,
        SubQuestBook,
        JournalPane
    }
    
    /// <summary>
    /// Static, so the current episode and section selection is shared by every viewer instance and
    /// survives the panel being hidden and shown again.
    /// </summary>
    static class Pointer {
        public static Episode Episode;
        public static Section Section;
        public static Page Page;
    }
    
    /// <summary>
    /// Segments per episode in the order ConstructPage added them, which follows the key sort in
    /// SetupJournal; an episode's first segment is what creates its chapter object.
    /// </summary>
    Dictionary<Episode, List<JournalSegment>> EpisodeDataSet = new Dictionary<Episode, List<JournalSegment>>();
    /// <summary>
    /// One chapter book per episode, filled by ConstructEpisode and looked up by UpdateChapter and
    /// PartBooks.
    /// </summary>
    Dictionary<Episode, GameObject> EpisodeObjects = new Dictionary<Episode, GameObject>();
    public bool UseSections;
    public UISprite spriteSection;
    public UISprite spritePages;

    private Episode SelectedChapter;
    public GameObject FXChapter;
    public GameObject FXSection;
    /// <summary>
    /// Page prefabs indexed by each page's TemplateID, here and in UIJournalViewerConstructor.
    /// </summary>
    public List<GameObject> FXPageTemplates = new List<GameObject>();
    public UITable uiTableChapter;
    public UITable uiTableSection;
    public UIGrid uiGridPages;
    public ScrollviewControl scrollViewControl;    
    /// <summary>
    /// Animations of the currently opened section and episode book; null means nothing is open,
    /// which CloseSections and CloseEpisodes check before playing in reverse.
    /// </summary>
    public Animation openSection;
    public Animation openEpisode;
    /// <summary>
    /// Tweens that PartBooks adds to the books before and after the opened one; ReversePart plays
    /// them back.
    /// </summary>
    private TweenPosition bookPartPreviousTween;
    private TweenPosition bookPartNextTween;
    
    /// <summary>
    /// Switches the HUD to quest viewer mode and locks player movement before building the journal;
    /// the section and page sprites appear only when sections are used.
    /// </summary>
    public override void Show()
    {
        base.Show();
        UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.QuestViewer;
        ExplorableRoomLogic.instance.SetPlayerLock(true);
        SetupJournal();
        spriteSection.enabled = UseSections;
        spritePages.enabled = UseSections;
    }
    
    /// <summary>
    /// Undoes Show's HUD mode and player lock, then unloads the template bundle of every collected
    /// segment, deriving each key the same way ConstructPage did so the keys match.
    /// </summary>
    public override void Hide( )
    {
        UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.Explorable;
        ExplorableRoomLogic.instance.SetPlayerLock( false );
        UIGamePanelManager.Instance.TheHUD.UIInventory.HideInventoryBarOverride(false);
        foreach (KeyValuePair<Episode, List<JournalSegment>> kvp in EpisodeDataSet)
        {
            foreach (PostmansJournal.JournalSegment s in kvp.Value)
            {
                BundleKey bk = JournalViewerTemplateAsset.CreateBundleKey(s.Item.ItemKey);
                BundleManager.Instance.UnloadBundle(bk);
            }
        }
        base.Hide();
    }
    
    
    /// <summary>
    /// True when zero or one episode has been collected.
    /// </summary>
    bool oneQuestVein {
        get{
            if (EpisodeDataSet.Count > 1)
                return false;
            return true;
        }
    }
    
    /// <summary>
    /// Sorting by ItemKey first fixes the order in which segments land in each episode list and the
    /// order chapter books are created in.
    /// </summary>
    public void SetupJournal(){
        List<UserItem>  items = ItemManager.FilterUserItemsByCategory(ItemManager.Instance.UserItemsToList(), ItemCategory.PostmansPage);
        items.Sort(( x,  y) => x.ItemKey.CompareTo(y.ItemKey));
        
        for (int i = 0; i < items.Count; ++i){
            Debug.Log("Initail order " + items[i].defn.key);
            ConstructPage(items[i]);
        }
    }

    
    /// <summary>
    /// Keys of ten characters or fewer are rejected before parsing; a key that passes still throws
    /// from Substring or Enum.Parse if it is too short or a field is not a member name.
    /// </summary>
    void ConstructPage(UserItem item){
        
        if (item.defn.key.Length <= 10){
            Debug.LogError("The Journal entry " + item.defn.key + " is not in the correct format. Expected; Episode/Section/Page. Aborting construction for this page.");
            return;
        }

        Episode    episode = BuildEpisode (item.defn.key);
        Page       page    = BuildPage    (item.defn.key);
        Section    section = BuildSection (item.defn.key);

        JournalSegment segment = new JournalSegment (episode, page, section, item);

        BundleKey bundleKey = JournalViewerTemplateAsset.CreateBundleKey(item.ItemKey);
        
        // The first segment of an episode creates both its list and its chapter book, so
        // EpisodeObjects already holds the chapter when the download callback below calls
        // UpdateChapter.
        if (!EpisodeDataSet.ContainsKey(episode)){
            List<JournalSegment> dataSet = new List<JournalSegment>();
            dataSet.Add(segment);
            EpisodeDataSet[episode] = dataSet;
            ConstructEpisode(episode);
        } else {
            List<JournalSegment> dataSet = EpisodeDataSet[episode];
            dataSet.Add(segment);
        }
        
        // Runs once the template bundle is available; until then segment.TemplateAsset stays null
        // and ConstructPages skips the segment.
        StartCoroutine( BundleManager.Instance.DownloadAndDo<JournalViewerTemplateAsset>(bundleKey, (JournalViewerTemplateAsset asset) => {
            if (asset == null){
                Debug.LogError("Journal viewer asset is null " + bundleKey.InnerKey);
                return;
            }
            
            segment.TemplateAsset = asset;
            segment.Title         = asset.ChapterTitle;            
            segment.Texture       = asset.ChapterIcon;         
            Debug.Log("Updating chapter + " + item.ItemKey + asset.ChapterTitle);
            UpdateChapter(segment, episode);
        }, Requests.RequestType.DefaultHighest, false));
        // Lays out the chapter table again, since a chapter may have just been added.
        uiTableChapter.Reposition();
    }
    
    /// <summary>
    /// With several segments in one episode, each finished download overwrites the chapter's title
    /// and icon, so the last to arrive is shown.
    /// </summary>
    void UpdateChapter(JournalSegment s, Episode e){
        Debug.Log("Updating chapter " + s.Title + " " + e.ToString());
        
        
        foreach(KeyValuePair<Episode, GameObject> kvp in EpisodeObjects){
            Debug.Log(" value of all;//" + kvp.Key.ToString());
        }
        
        GameObject TheCurrentChapter = EpisodeObjects[e];
        // The size is reset to 0.07 first so a short title doesn't keep a shrunk size; titles over
        // 18 characters drop to 0.04, e.g. a 20-character title gets 0.04 and an 18-character one
        // keeps 0.07.
        TheCurrentChapter.GetComponentInChildren<ClickableUIItem>().Title.characterSize = 0.07f;
        
        if (s.Title.Length > 18){
            TheCurrentChapter.GetComponentInChildren<ClickableUIItem>().Title.characterSize = 0.04f;
        };
        
        TheCurrentChapter.GetComponentInChildren<ClickableUIItem>().Title.text           = s.Title;
        TheCurrentChapter.GetComponentInChildren<ClickableUIItem>().Icon.mainTexture     = s.Texture;
        
    }
    
    
    /// <summary>
    /// Reads characters 3 to 5 of the key; BuildSection reads 7 to 9 and BuildPage 11 to 13.
    /// </summary>
    Episode BuildEpisode(string key){
        return (Episode)Enum.Parse(typeof(Episode), key.Substring(3, 3));
    }

    Section BuildSection(string key){
        return (Section)Enum.Parse(typeof(Section), key.Substring(7, 3));
    }

    Page BuildPage(string key){
        return (Page)Enum.Parse(typeof(Page), key.Substring(11, 3));
    }

    /// <summary>
    /// Must not run for episodes ConstructPage already built, since ConstructEpisode's Add throws
    /// on a duplicate key.
    /// </summary>
    void ConstructChapters(){
        foreach (KeyValuePair<Episode, List<JournalSegment>> kvp in EpisodeDataSet){
            ConstructEpisode(kvp.Key);
        }
    }
    
    /// <summary>
    /// Dictionary.Add throws ArgumentException if this episode already has a chapter.
    /// </summary>
    void ConstructEpisode(Episode e){
        GameObject go = NGUITools.AddChild(uiTableChapter.gameObject, FXChapter);
        go.GetComponentInChildren<ClickableUIItem>().Build(e, this);            
        go.name = "EPISODE - " + e.ToString();
        EpisodeObjects.Add(e, go);
    }
    
    /// <summary>
    /// Adds one section entry per call with no duplicate check, so two segments in the same section
    /// produce two entries.
    /// </summary>
    void ConstructSection(Episode e, Section s){
        GameObject go = NGUITools.AddChild(uiTableSection.gameObject, FXSection);
        go.GetComponentInChildren<ClickableUIItem>().Build(e, s, this);
        go.gameObject.name = "SECTION - " + s.ToString();
        
    }
    
    /// <summary>
    /// Creates one page object per PageData entry, choosing the prefab by TemplateID; sectionNumber
    /// only labels the object name, e.g. "Section 0 -  Page 1 / N".
    /// </summary>
    void ConstructPages(JournalSegment j, int sectionNumber){
        uiGridPages.keepWithinPanel = true;
        JournalViewerTemplateAsset templateAsset = j.TemplateAsset;
        if (templateAsset == null){
            Debug.LogWarning("Journal template not loaded for " + j.Item.ItemKey);
            return;
        }
        for (int i = 0; i < templateAsset.PageData.Count; ++i){
            
            Debug.Log("Available templates " + FXPageTemplates.Count + "- Asking for template " + j.TemplateAsset.PageData[i].TemplateID);
            Debug.Log(FXPageTemplates[j.TemplateAsset.PageData[i].TemplateID]);
            GameObject go = NGUITools.AddChild(uiGridPages.gameObject, FXPageTemplates[j.TemplateAsset.PageData[i].TemplateID]);
            
            go.name = "Section " + sectionNumber + " -  Page " + (i+1) + " / " + templateAsset.PageCount + " - Template : " + FXPageTemplates[j.TemplateAsset.PageData[i].TemplateID];
            List<ModuleData> data = templateAsset.PageData[i].TemplateModuleData;
            go.GetComponent<JournalViewerTemplate>().Fill(data);
            // Pages start far below the view before uiGridPages.Reposition places them in the
            // grid.
            go.transform.localPosition = new Vector3(transform.localPosition.x, -1000);
            Debug.Log("Construction of " + i + " > " + go.name);
        }
        uiGridPages.Reposition();
    }
    
    /// <summary>
    /// "Sections" drops back from pages to the section list; "Episodes" drops back to the chapter
    /// list, clearing both pages and sections; any other value does nothing.
    /// </summary>
    public void UpdateFocus(string s){
        if (s == "Sections"){
            DestroyPages();
            CloseSections();
        } else if (s == "Episodes"){
            DestroyPages();
            DestroySections();
            CloseEpisodes();
        }
    }

    void CloseSections(){
        if(!openSection)
            return; //if there is no open section.
        // A negative speed with the time set to the clip's end plays the open animation backwards,
        // here at twice normal speed; CloseEpisodes does the same at normal speed.
        openSection.animation["Book_Open_Blast_v02"].speed = -2;
        openSection.animation["Book_Open_Blast_v02"].time = openSection.animation["Book_Open_Blast_v02"].length;
        openSection.Play("Book_Open_Blast_v02");
        openSection = null;
    }
    
    void CloseEpisodes(){
        if(!openEpisode)
            return; //if there is no open episode.
        openEpisode.animation["Book_Open_Blast_v02"].speed = -1;
        openEpisode.animation["Book_Open_Blast_v02"].time = openEpisode.animation["Book_Open_Blast_v02"].length;
        openEpisode.animation.Play("Book_Open_Blast_v02");
        AR_AudioManager.Instance.PlayUIAudio("JournalClose","");
        ReversePart();
    }

    /// <summary>
    /// Reverses whichever neighbour tweens PartBooks created; each tween's finish handler destroys
    /// it and clears the open section and episode.
    /// </summary>
    private void ReversePart(){
        if (bookPartPreviousTween){
            bookPartPreviousTween.PlayReverse();
            EventDelegate.Add(bookPartPreviousTween.onFinished, ReverseRemoveTweenComponent);
        }
        if (bookPartNextTween){
            bookPartNextTween.PlayReverse();
            EventDelegate.Add(bookPartNextTween.onFinished, ForwardRemoveTweenComponent);
        }    
        if (bookPartNextTween || bookPartPreviousTween == null){
            openSection = null;
            openEpisode = null;
        }
    }
    
    private void ForwardRemoveTweenComponent(){
        if (bookPartNextTween){
            Destroy(bookPartNextTween);
        }
        openSection = null;
        openEpisode = null;
        
    }
    private void ReverseRemoveTweenComponent(){
        if (bookPartPreviousTween){
            Destroy(bookPartPreviousTween);
        }
        openSection = null;
        openEpisode = null;
    }
    
    
    /// <summary>
    /// Children are gathered into a list first so the enumeration over the transform ends before
    /// any child is destroyed.
    /// </summary>
    void DestroyPages(){
        List<GameObject> elements = new List<GameObject>();
        
        foreach (Transform child in uiGridPages.transform){
            elements.Add(child.gameObject);    
        }
        
        elements.ForEach(child => {            
            NGUITools.Destroy(child);                      
        });
    }
    
    void DestroySections(){
        List<GameObject> elements = new List<GameObject>();
        
        foreach (Transform child in uiTableSection.transform){
            elements.Add(child.gameObject);    
        }
        
        elements.ForEach(child => {            
            Destroy(child);                      
        });
    }
    
    
    
    
    /// <summary>
    /// Throws KeyNotFoundException if no segment was collected for the episode. With sections on,
    /// it adds one section entry per segment and focuses the section list; otherwise it builds
    /// pages for every segment at once.
    /// </summary>
    public void ClickEvent(Episode e){
        List<JournalSegment> segments = EpisodeDataSet[e];
        Pointer.Episode = e;
        if (UseSections){
            foreach (JournalSegment s in segments){
                ConstructSection(e, s.Section);
            }
            uiTableSection.Reposition();
            scrollViewControl.FocusScrollView("Sections");
        } else {
            ClickEvent(e, Section.None, true);
        }
    }
    /// <summary>
    /// Walks EpisodeObjects in enumeration order, so preGo ends as the entry just before e and
    /// fwdGo as the one just after. E.g. with E00, E01, E02 and e = E01, E00 slides 750 units left
    /// and E02 750 right over half a second; for the first episode only the next book moves.
    /// </summary>
    public void PartBooks(Episode e){
        bool found = false;
        GameObject preGo = null;
        GameObject fwdGo = null;
        foreach (KeyValuePair<Episode, GameObject> kvp in EpisodeObjects){
            if (!found){
                if (kvp.Key == e){
                    found = true;
                } else {
                    preGo = kvp.Value;
                }
            } else {
                fwdGo = kvp.Value;
                break;
            }
        }
        if (preGo!= null){
            Debug.Log("Previous   " + preGo.gameObject.name);
            TweenPosition tweenPosition = preGo.gameObject.AddComponent<TweenPosition>();
            tweenPosition.from = preGo.transform.localPosition;
            tweenPosition.to = new Vector3(preGo.transform.localPosition.x - 750, preGo.transform.localPosition.y);
            tweenPosition.duration = 0.5f;
            tweenPosition.PlayForward();
            bookPartPreviousTween = tweenPosition;
        };
        
        if (fwdGo != null){
            Debug.Log("Forward   " + fwdGo.gameObject.name);
            TweenPosition tweenPosition = fwdGo.gameObject.AddComponent<TweenPosition>();
            tweenPosition.from = fwdGo.transform.localPosition;
            tweenPosition.to = new Vector3(fwdGo.transform.localPosition.x + 750, fwdGo.transform.localPosition.y);
            tweenPosition.duration = 0.5f;
            tweenPosition.PlayForward();
            bookPartNextTween = tweenPosition;
        }
    }
    
    /// <summary>
    /// showAllSections ignores s and builds every segment's pages. sectionNumber counts only
    /// segments actually built, so labels start at 0 with no gaps.
    /// </summary>
    public void ClickEvent(Episode e, Section s, bool showAllSections = false){
        Pointer.Section = s;
        List<JournalSegment> segments = EpisodeDataSet[e];
        int sectionNumber = 0;
        Debug.Log("Construction of " + e + " " + s + " " + sectionNumber);
        foreach (JournalSegment seg in segments){
            if (!showAllSections) {
                if (seg.Section == s){
                    ConstructPages(seg, sectionNumber++);
                }
            } else {
                ConstructPages(seg, sectionNumber++);
            }
        }
        scrollViewControl.FocusScrollView("Pages");
        
    }
    
    public void ClickEvent(Page p){
        
    }
    
}
