/*
 * Fills the HUD's quest icons with the main quest and the active side quests, then shows or hides
 * the popup. PopulateSideQuests waits until the main quest is no longer pending and the
 * communicator is enabled, puts the main quest in icon 0, fills the following icons with side
 * quests, hides the rest, and raises questUpdate when any icon is shown. ShowUpdated,
 * RefreshIconMode and permission changes act on the icons whose quest matches.
 */
using System.Collections;
using UnityEngine;
using QuestSystem;
using System.Collections.Generic;

public class UIQuestHUDPopup : UIHUDElement {

	public enum QuestState
	{
		QuestIconShown,
		QuestClicked
	}
	/// <summary>
	/// Starts with an empty delegate, so UpdateQuest can raise the event without a null check.
	/// </summary>
	public event ViewUpdateHandler questUpdate = delegate {};
	public delegate void ViewUpdateHandler(QuestState state);

    public UIQuestIconController[] QuestIcons;

    private void Awake()
    {
        Singleton<PermissionManager>.Instance.OnPermissionUpdate += HandlePermissionUpdate;
    }

    private void OnDestroy()
    {
        // Unsubscribes only while the PermissionManager still exists, which avoids touching it
        // during shutdown.
        if (Singleton<PermissionManager>.IsCreated)
        {
            Singleton<PermissionManager>.Instance.OnPermissionUpdate -= HandlePermissionUpdate;
        }
    }

    public void PopulateSideQuests()
    {
        StartCoroutine(PopulateSideQuestsAsync());
    }

    /// <summary>
    /// Only the first icon is changed; it holds the main quest when one exists.
    /// </summary>
    public void SetQuestIconGlowColor(bool tutorialMode){
    	QuestIcons[0].SetGlowColor(tutorialMode);
    }
    private IEnumerator PopulateSideQuestsAsync()
    {
        int iterator = 0;
        bool showingAny = false;

        while(QuestManager.Instance.WaitingForMainQuest)
        {
            yield return null;
        }

        while (!UIGamePanelManager.Instance.TheHUD.IsCommunicatorEnabled())
        {
            yield return null;
        }

        if(QuestManager.Instance.HasMainQuest)
        {
	        QuestIcons[iterator].Generate(QuestManager.Instance.MainQuest, 
            	QuestManager.Instance.MainQuest.ToShowStatus == Quest.UpdateStatus.NewQuest);
	        showingAny = true;
	        iterator++;
        }
        else
        {
        	Debug.LogError("NO MAIN QUEST");
        }

        foreach(Quest q in QuestManager.Instance.FindActiveSidequests())
        {
			// Side quests marked NewTask are left out of the icons.
			if(q.ToShowStatus == Quest.UpdateStatus.NewTask) 
			{
				continue;
			}	
		
			// Stops when the icons run out, so any remaining side quests are not shown.
			if(iterator >= QuestIcons.Length)
			{
				break;
			}	

			QuestIcons[iterator].gameObject.SetActive(true);
			QuestIcons[iterator].Generate(q, 
				q.ToShowStatus == Quest.UpdateStatus.NewQuest);
			showingAny = true;
			iterator++;
        }

        // Hides the icons left unused by this pass, so quests from an earlier run do not linger.
        while (iterator < QuestIcons.Length)
	    {
	        QuestIcons[iterator].Hide();
	        iterator++;
	    }
        
        if(showingAny)
        {
            Show();

			UpdateQuest(QuestState.QuestIconShown);
        }
        else
        {
            Hide();
        }
        
    }

    public void ShowUpdated(Quest quest)
    {
        if (quest == null)
        {
            return;
        }

		foreach(UIQuestIconController icon in QuestIcons)
		{
			if(icon.Quest != null && icon.Quest.key == quest.key)
			{
				icon.ShowUpdatedEffect();
			}
		}

		// Clears the status after the effect, so the next populate does not mark the quest as new
		// again.
		quest.ToShowStatus = Quest.UpdateStatus.None;
    }

    public void RefreshIconMode(Quest quest)
    {
        if (quest == null)
        {
            return;
        }

        foreach(UIQuestIconController icon in QuestIcons)
        {
            if(icon.Quest != null && icon.Quest.key == quest.key)
            {
                icon.RefreshMode();
            }
        }
    }

    private void HandlePermissionUpdate(string permission)
    {
        foreach(UIQuestIconController icon in QuestIcons)
        {
            if(icon.Quest != null)
			{
               icon.RefreshMode();
			}
        }
    }

    public void UpdateQuest(QuestState quest)
	{
		questUpdate(quest);
	}
}
