/*
 * Gives the player one postman's page they do not yet hold and whose quest has status H.
 * DoActionImpl picks the candidate and records whether any page was held before. GiveJournalPage
 * then adds the page and shows an item panel. The full panel is stored in currentPanel, which
 * IsFinished and, with ShowDialog set, ReadyToEnqueue both wait on. The room's postbox props are
 * also reset to Default.
 */
using UnityEngine;
using CinemaDirector;
using System.Collections.Generic;
using Item;
using QuestSystem;
using InteractionSystem;
using InteractionSystem.Manager;
using InteractionSystem.Actions;

[CutsceneItem("Specialised", "Postbox Page", CutsceneItemGenre.ActorItem)]
public class ActionGivePostboxPage : InteractionSystem.Actions.Action
{
    public bool ShowDialog   = false;
    public bool ShowItem     = true;
    
    /// <summary>
    /// Set only when the full item-get panel is shown; while it is non-null the action reports
    /// itself unfinished.
    /// </summary>
    private UIGamePanel currentPanel;

    public ActionGivePostboxPage()
    {
    }

    public override bool IsReady
    {
        get
        {
            return base.IsReady;
        }
    }

    public override bool ReadyToEnqueue
    {
        get
        {
            if (ShowDialog)
            {
                return currentPanel == null;
            }
            else
            {
                return base.ReadyToEnqueue;
            }
        }
    }

    protected override void DoActionImpl (InteractionContext context)
    {
        // A page qualifies when the player has no user item for it, or one with count zero or
        // less, and the quest named by its qkey detail exists with status H.
        List<ItemDefn> allItems = ItemManager.FilterItemDefinitionsByCategory(ItemManager.Instance.ItemDefinitionsToList(),ItemCategory.PostmansPage);
        List<ItemDefn> validItems = new List<ItemDefn>();

        for(int i = 0; i < allItems.Count; i++)
        {
            ItemDefn itemDefn =  allItems[i];
            UserItem userItem = ItemManager.Instance.GetUserItem(itemDefn.key);

            if(userItem == null || userItem.Count <= 0)
            {
                string qkey = itemDefn.details.GetString("qkey");
                Quest quest = QuestSystem.QuestManager.Instance.GetQuest(qkey);

                if(quest != null && quest.UserStatus.Equals(Quest.QuestStatus.H))
                {
                    validItems.Add(itemDefn);
                }
            }
        }
        // Read before the page is added; reading it afterwards would count the new page and the
        // first-acquisition check could never pass.
        bool HadAJournalPageBefore = HasAJournalPage();
        bool thisIsAFirstPagePickUp = false;

        if (validItems.Count > 0)
        {
            // Only the first candidate in definition-list order is given, so at most one page is
            // added per run.
            thisIsAFirstPagePickUp = GiveJournalPage(validItems[0]);

            // Postboxes are reset whenever a candidate existed, even if GiveJournalPage reported
            // no gain.
            List<Prop> props = PropManager.Instance.GetAllPropsInExplorableRoom("PRP_PostBox");

            foreach (Prop prop in props)
            {
                if (prop.stateMachine.CurrentState.StateName != "Default")
                {
                    prop.ChangeState("Default");
                }
            }
        }

        if (!HadAJournalPageBefore && thisIsAFirstPagePickUp)
        {
            // Someone had no page before, and after this event, someone does get a page!  Yay!
            // This is an amazing event.
            Log.TrackEvent("RALearningKeyFirstAcquire");
            Log.TrackGA("RA:LearningKey:AcquireAnyEver");
        }
    }

    private static bool HasAJournalPage()
    {
        List<UserItem> userItems = ItemManager.FilterUserItemsByCategory(ItemManager.Instance.UserItemsToList(),ItemCategory.PostmansPage);

        return (userItems.Find (k => k.Count > 0) != null) ? true : false;
    }

    private bool GiveJournalPage(ItemDefn defn)
    {
        if (defn == null) { return false; }

        UserItem existingJournalPage = ItemManager.Instance.GetUserItem(defn.key);
        int existingCount = (existingJournalPage != null) ? existingJournalPage.Count : 0;
        // The return of AddItem is treated as the new count; for example, 0 before and 1 after
        // gives a gain of 1.
        int updatedCount = ItemManager.Instance.AddItem(defn.key,1);

        bool newItemObtained = (updatedCount - existingCount) > 0;

        if(newItemObtained)
        {
            // No user item beforehand gets the full panel that the action then waits on; an
            // existing entry with count zero gets the small panel and a sound and does not hold up
            // IsFinished.
            if (existingJournalPage == null)
            {
                UIItemGetPanel UIitemgetpanel = (UIItemGetPanel)UIGamePanelManager.Instance.Show<UIItemGetPanel>();

                UserItem newItem = new UserItem(defn.key, updatedCount - existingCount);

                UIitemgetpanel.Populate (newItem, false, true);

                currentPanel = UIitemgetpanel;
            }
            else
            {
                UIItemGetSmallPanel UIitemgetpanel = (UIItemGetSmallPanel)UIGamePanelManager.Instance.Show<UIItemGetSmallPanel>();

                UserItem newItem = new UserItem(defn.key, updatedCount - existingCount);

                UIitemgetpanel.Populate(newItem);

                AR_AudioManager.Instance.PlayUIAudio("ReceiveItem", newItem.defn.soundKey, false, 0.65f);
            }
        }
        return newItemObtained;
    }

    public override bool IsFinished
    {
        get 
        {
            return currentPanel == null;
        }
    }
}
