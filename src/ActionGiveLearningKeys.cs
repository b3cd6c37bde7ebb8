/*
 * Tries to add every learning-key item the player lacks whose linked quest has status H, shows a
 * pickup panel for each key, and logs an analytics event the first time the player ever holds a
 * key. DoActionImpl builds the list of keys and calls GiveLearningKey for each one.
 * GiveLearningKey adds the item and opens the UI. When ShowDialog is set, the panel it stores in
 * currentPanel is what IsReady, ReadyToEnqueue and IsFinished check, so the action holds its
 * sequence while that reference is set.
 */
using Item;
using System.Collections.Generic;
using CinemaDirector;
using System;
using QuestSystem;

[CutsceneItem("Specialised", "LearningKeys", CutsceneItemGenre.SpecialisedItem)]
public class ActionGiveLearningKeys : InteractionSystem.Actions.Action
{
    /// <summary>
    /// When true this takes precedence over ShowItem, and the large panel opens only for keys whose
    /// count actually rose.
    /// </summary>
    public bool ShowDialog = false;
    public bool ShowItem = true;
    private UIGamePanel currentPanel;

    /// <summary>
    /// With ShowDialog, the action reports ready only while no panel is tracked; otherwise it uses
    /// the base rule.
    /// </summary>
    public override bool IsReady
    {
        get
        {
            if (ShowDialog)
            {
                return currentPanel == null;
            }
            else
            {
                return base.IsReady;
            }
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

    protected override void DoActionImpl(InteractionContext context)
    {
        int keysGiven = 0;

        // All item definitions in the LearningKey category, whether or not the player owns them.
        List<ItemDefn> definitionsAndNamp = ItemManager.FilterItemDefinitionsByCategory(ItemManager.Instance.ItemDefinitionsToList(), ItemCategory.LearningKey);
        List<ItemDefn> keysToGive = new List<ItemDefn>();
        for (int i = 0; i < definitionsAndNamp.Count; i++)
        {
            ItemDefn defn = definitionsAndNamp[i];

            UserItem userItem = ItemManager.Instance.GetUserItem(defn.key);
            // A key counts as missing when there is no user item for it or its count is zero or
            // less.
            if (userItem == null || userItem.Count <= 0)
            {
                // The "chpkey" detail links the key to a chapter; a key whose chapter finds no
                // quest, or whose quest is not in status H, is skipped.
                string chapterKey = defn.details.GetString("chpkey");
                Quest questToLink = QuestManager.Instance.FindQuestByRAChapter(chapterKey);
                if (questToLink != null && questToLink.UserStatus.Equals(Quest.QuestStatus.H))
                {
                    keysToGive.Add(defn);
                }
            }
        }

        // Read before any AddItem call, so the first-acquire events below fire only if the player
        // held no key before this run.
        bool hadKeys = ActionGiveLearningKeys.HasALearningKey();
        bool givenKey = false;
        if (keysToGive.Count > 0)
        {
            foreach (ItemDefn defn in keysToGive)
            {
                bool gaveKey = GiveLearningKey(defn);
                if (gaveKey)
                {
                    givenKey = true;
                }
            }
        }        
        // Example: no keys held, two candidates, and one AddItem raises a count from 0 to 1, so
        // givenKey is true and each event is tracked once.
        if (!hadKeys && givenKey)
        {
            Log.TrackEvent("RALearningKeyFirstAcquire", null);
            Log.TrackGA("RA:LearningKey:AcquireAnyEver");
        }
    }


    static bool HasALearningKey()
    {
        List<UserItem> learningKeys = ItemManager.FilterUserItemsByCategory(ItemManager.Instance.UserItemsToList(), ItemCategory.LearningKey);
        return learningKeys.Find(k => k.Count > 0) != null;
    }


    private bool GiveLearningKey(ItemDefn defn)
    {
        if (defn == null)
        {
            return false;
        }

        UserItem userItem = ItemManager.Instance.GetUserItem(defn.key);
        // A missing user item counts as 0, so the difference from AddItem's returned count is the
        // amount received; for example 0 before and 1 returned gives 1.
        int countBefore = userItem != null ? userItem.Count : 0;
        int currentCount = ItemManager.Instance.AddItem(defn.key, 1);

        bool hasReceived = currentCount - countBefore > 0;
        if (ShowDialog)
        {
            if (hasReceived)
            {
                // Each received key opens its own panel and overwrites currentPanel, so the last
                // panel opened is the one the action waits on.
                UIItemGetPanel panel = UIGamePanelManager.Instance.Show<UIItemGetPanel>(false);
                UserItem newUserItem = new UserItem(defn.key, currentCount - countBefore);
                panel.Populate(newUserItem, true);
                currentPanel = panel;
            }
        }
        else if (ShowItem)
        {
            // This path runs whether or not the count rose, so the panel may be populated with a
            // count of zero.
            UIItemGetSmallPanel panel = UIGamePanelManager.Instance.Show<UIItemGetSmallPanel>(false);
            UserItem newUserItem = new UserItem(defn.key, currentCount - countBefore);
            panel.Populate(newUserItem);
            AR_AudioManager.Instance.PlayUIAudio("ReceiveItem", newUserItem.defn.soundKey, false, 0.65f);
        }

        return hasReceived;
    }

    public override bool IsFinished
    {
        // This class sets currentPanel only in the ShowDialog branch, so without a dialog the
        // action reports finished right after it runs.
        get { return this.currentPanel == null; }
    }
}
