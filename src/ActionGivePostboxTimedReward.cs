/*
 * Awards one postman's page the player lacks and whose quest has status H, without touching any
 * props. DoActionImpl filters candidates, notes whether any page was held, and hands the first
 * candidate to GiveJournalPage. That method adds the item and picks a full or small item panel
 * from whether a user item existed. Only the full panel is stored in currentPanel, which gates
 * IsFinished and, when ShowDialog is on, ReadyToEnqueue.
 */
using UnityEngine;
using CinemaDirector;
using System.Collections.Generic;
using Item;
using QuestSystem;
using InteractionSystem;
using InteractionSystem.Manager;
using InteractionSystem.Actions;

[CutsceneItem("Specialised", "Timed reward", CutsceneItemGenre.ActorItem)]
public class ActionGivePostboxTimedReward : InteractionSystem.Actions.Action
{
    public bool ShowDialog   = false;
    public bool ShowItem     = true;
    
    private UIGamePanel currentPanel;

    public ActionGivePostboxTimedReward()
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
                // With ShowDialog set, enqueue readiness depends only on whether a full panel is
                // currently held.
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
        // Candidates are pages with no user item or a count of zero or less, whose qkey detail
        // names an existing quest with status H.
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
        // Must be evaluated before GiveJournalPage, or the page just added would make it true.
        bool HadAJournalPageBefore = HasAJournalPage();
        bool thisIsAFirstPagePickUp = false;

        if (validItems.Count > 0)
        {
            thisIsAFirstPagePickUp = GiveJournalPage(validItems[0]);
        }

        // Fires only when no page was held before and this run produced a gain, so each player
        // triggers it once at most through this path.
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

        // True when any held page has a positive count; an empty list gives false.
        return (userItems.Find (k => k.Count > 0) != null) ? true : false;
    }

    private bool GiveJournalPage(ItemDefn defn)
    {
        if (defn == null) { return false; }

        UserItem existingJournalPage = ItemManager.Instance.GetUserItem(defn.key);
        int existingCount = (existingJournalPage != null) ? existingJournalPage.Count : 0;
        // For example, an entry at count 0 that becomes 1 yields a difference of 1 and counts as
        // obtained.
        int updatedCount = ItemManager.Instance.AddItem(defn.key,1);

        bool newItemObtained = (updatedCount - existingCount) > 0;

        if(newItemObtained)
        {
            // Only a missing user item leads to the full panel and sets currentPanel.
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
