/*
 * Makes a journal book item clickable and opens it with an animation before handing the selection
 * to the journal viewer. One of the three Build overloads must run first. It records whether the
 * item is an episode, section or page, the selection it stands for, and the viewer it reports to.
 * A press plays a click sound. A click starts the OpenBook coroutine, which plays the glow, sounds
 * and opening clip, waits for the clip to end, then calls the ClickEvent overload that matches the
 * item type. Episode and section items also claim a slot on the viewer, so further clicks are
 * ignored while that slot is filled.
 */
using System.Collections;
using UnityEngine;

public class ClickableUIItem : MonoBehaviour
{
    public Animation anim;

    /// <summary>
    /// Until a Build overload runs this holds Episode, the enum's zero value.
    /// </summary>
    UIItemType ItemType;
    UIJournalViewer JournalViewer;
    public UIJournalViewer.Episode Episode;
    public UIJournalViewer.Section Section;
    public UIJournalViewer.Page Page;

    public TextMesh Title;
    public UITexture Icon;
    public ParticleSystem BookGlow;

    void Start()
    {
        anim.Play("Book_Idle0");
    }

    public void Build(UIJournalViewer.Episode chapter, UIJournalViewer journalViewer)
    {
        // Each overload resets the fields it does not take to None, so a reused item keeps no
        // stale section or page.
        ItemType = UIItemType.Episode;
        Episode = chapter;
        Section = UIJournalViewer.Section.None;
        Page = UIJournalViewer.Page.None;
        JournalViewer = journalViewer;
    }

    public void Build(UIJournalViewer.Episode episode, UIJournalViewer.Section shard, UIJournalViewer journalViewer)
    {
        ItemType = UIItemType.Section;
        Episode = episode;
        Section = shard;
        Page = UIJournalViewer.Page.None;
        JournalViewer = journalViewer;
    }

    public void Build(UIJournalViewer.Episode episode, UIJournalViewer.Section section, UIJournalViewer.Page page, UIJournalViewer journalViewer)
    {
        ItemType = UIItemType.Page;
        Episode = episode;
        Section = section;
        Page = page;
        JournalViewer = journalViewer;
    }

    public void OnHover(bool isOver)
    {
    }

    public void OnPress(bool isMouseDown)
    {
        if (isMouseDown)
        {
            AR_AudioManager.Instance.PlayUIAudio("QuestPanelClick", string.Empty, false, 0f);
        }
    }

    public void OnClick()
    {
        Debug.Log("Click event called");

        switch (ItemType)
        {
            case UIItemType.Episode:
                // The slot is shared by all episode items on this viewer. Storing this item's
                // Animation marks it taken. This class never clears it.
                if (JournalViewer.openEpisode != null)
                {
                    Debug.Log("Click event open episode, abandoning");
                    // if an episode is open, dont open it again (you can spam click it)
                    return;
                }
                JournalViewer.openEpisode = anim;
                break;

            case UIItemType.Section:
                if (JournalViewer.openSection != null)
                {
                    Debug.Log("Click event open section, abandoning");
                    // if a section is open, dont open it again (you can spam click it)
                    return;
                }
                JournalViewer.openSection = anim;
                break;
        }

        // Page items skip both slot checks, so every click on a page starts a new coroutine.
        StartCoroutine(OpenBook());
    }

    IEnumerator OpenBook()
    {
        Debug.Log("Open book method called");

        if (anim.IsPlaying("Book_Open_Blast_v02"))
        {
            Debug.Log("Animation is currently playing");
        }

        AR_AudioManager.Instance.PlayUIAudio("JournalOpen", string.Empty, false, 0f);

        BookGlow.Play();
        // Playback speed is set to 1 before playing, so the clip runs forward at normal rate
        // whatever speed was set on it before.
        anim["Book_Open_Blast_v02"].speed = 1.0f;
        anim.Play("Book_Open_Blast_v02");

        // fire sound effect and animation (anim.Play)
        AR_AudioManager.Instance.PlayUIAudio("CraftingBookOpen", string.Empty, false, 0.3f);
        // The viewer is told which episode is opening while the clip is still playing, before the
        // wait below.
        JournalViewer.PartBooks(Episode);

        // The coroutine checks once per frame, at the end of the frame. ClickEvent runs only after
        // the clip has stopped.
        while (anim.IsPlaying("Book_Open_Blast_v02"))
        {
            yield return new WaitForEndOfFrame();
        }

        switch (ItemType)
        {
            case UIItemType.Episode:
                {
                    JournalViewer.ClickEvent(Episode);
                    break;
                }
            case UIItemType.Section:
                {
                    JournalViewer.ClickEvent(Episode, Section, false);
                    break;
                }
            case UIItemType.Page:
                {
                    JournalViewer.ClickEvent(Page);
                    break;
                }
        }
    }

    /// <summary>
    /// Declared order is Episode, Page, Section, so Episode is value 0.
    /// </summary>
    enum UIItemType
    {
        Episode,
        Page,
        Section
    }
}
