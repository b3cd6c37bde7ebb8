/*
 * Base for side quest panels. Populate copies a quest's title, description, giver avatar, icon,
 * rewards and task rows into serialized widgets, and subclasses call it before adding their own
 * text and sound. Reward rows with nothing to show are deactivated. The giver avatar loads through
 * ChangeNpc, and a coroutine waits for it before hiding its name tag. Hiding the panel also
 * refreshes the HUD's side quest icons.
 */
using UnityEngine;
using System.Collections;

using System;
using Bundles;

public abstract class SideQuestPanelController : UIGamePanel
{
	/// <summary>
	/// Inside this class and its subclasses, the name PanelType refers to this nested enum rather
	/// than the top-level one.
	/// </summary>
	public enum PanelType
	{
		Description,
		Complete
	}
	
	[Serializable]
	private class UITask
	{
		public GameObject 	parent;
		public UIToggle 	checkbox;
		public UILabel 		description;
	}

	#region Serialized Variables
	[SerializeField]
	private UILabel 			labelQuestTitle;
	[SerializeField]
	protected UILabel 			labelQuestDescription;
	[SerializeField]
	private UITexture 			giverIcon;
	
	[SerializeField]
	private GameObject 			aetherParent;
	[SerializeField]
	private UILabel 			labelAetherAmount;
	
	[SerializeField]
	private GameObject 			rpParent;
	[SerializeField]
	private UILabel 			labelRPAmount;

	[SerializeField]
	private GameObject 			itemParent;
	[SerializeField]
	private UIUserItem			itemReward;
	
	[SerializeField]
	private UITask[]			tasks;

	[SerializeField]
	public UITexture iconTexture;

    [SerializeField]
    public VisualAvatar avatar;
	#endregion

	#region Controller Fields
	private QuestSystem.Quest 	quest;
	#endregion // Controller Fields

	#region Controller Methods
	public override void Hide()
	{
		base.Hide();
		// Runs after base.Hide, so the HUD icons are rebuilt once this panel has started hiding.
		UIGamePanelManager.Instance.TheHUD.UIQuestIcons.PopulateSideQuests();
	}

	public virtual void Populate( QuestSystem.Quest quest )
	{
		// A null quest logs an error and leaves every widget as it was.
		if(quest == null)
		{
			Debug.LogError("Trying to show side quest panel, but passed quest was null!");
			return;
		}
		
		this.quest = quest;

		if(labelQuestTitle) { labelQuestTitle.text = this.quest.name; }
		if(labelQuestDescription) { labelQuestDescription.text = quest.InitialText; }

        if (!string.IsNullOrEmpty(this.quest.GiverKey))
        {
            // The NPC id is the giver key with a Bundle: prefix.
            avatar.ChangeNpc("Bundle:" + this.quest.GiverKey);
            StartCoroutine(HideNameTagWhenReady());
        }

		if (iconTexture != null) 
		{
			BundleKey bundleKey = QuestSystem.Quest.CreateIconBundleKey(quest.QuestKey);

			StartCoroutine(BundleManager.Instance.DownloadAndSetUITexture(iconTexture, bundleKey, true));
		}
		
		Item.Package rewardsPackage = this.quest.rewards;

       Item.PackageItem rewardItem = null;
		if(rewardsPackage != null)
		{
			// A reward amount is shown only if its label exists and the amount is above zero.
			// Otherwise the parent is deactivated, so a missing label also hides a nonzero reward.
			if(labelRPAmount && rewardsPackage.RP > 0) { labelRPAmount.text = rewardsPackage.RP.ToString(); }
			else if(rpParent) { rpParent.SetActive(false); }
			
			if(labelAetherAmount && rewardsPackage.Aether > 0) { labelAetherAmount.text = rewardsPackage.Aether.ToString(); }
			else if(aetherParent) { aetherParent.gameObject.SetActive(false); }
			
			// Keeps the first non-null entry of Items; only one item reward is displayed.
			foreach(Item.PackageItem item in rewardsPackage.Items)
			{
				rewardItem = item;
				
				if(rewardItem != null) { break; }
			}
		}
		
		if(rewardItem != null && itemReward)
		{
			itemReward.SetItem(new Item.UserItem(rewardItem.ItemKey, rewardItem.Amount), false, false, Requests.RequestType.UITextureBundleCritical);
		}
		else if(itemParent) { itemParent.gameObject.SetActive(false); }
		
		// For SIDE quests, row i shows condition i, rows beyond the condition count are hidden,
		// and a null condition leaves its row unchanged. MAIN quests first hide every row, then
		// show one row per description of the current task.
		if(tasks.Length > 0)
		{
			if(this.quest.QuestType == QuestSystem.QuestType.SIDE)
			{
				for(int i = 0; i < tasks.Length; i++)
				{
					UITask task = tasks[i];
					
					if(this.quest.conditions.Count <= i)
					{
						task.parent.SetActive(false);
						continue;
					}
					else
					{
						QuestSystem.QuestCondition condition = this.quest.conditions[i];
                        if (condition == null)
                        {
                            continue;
                        }
						
						task.description.text = condition.ToString();
					}
				}
			}
			else if(this.quest.QuestType == QuestSystem.QuestType.MAIN)
			{
				for(int i = 0; i < tasks.Length; i++)
				{
					tasks[i].parent.SetActive(false);
				}

				bool hasActiveTask = false;
				for(int i = 0; i < tasks.Length; i++)
				{
					UITask task = tasks[i];
					
					if(task == null || this.quest.CurrentTask.Descriptions.Count <= i)
					{
						task.parent.SetActive(false);
						continue;
					}
					else
					{
						QuestSystem.QuestTaskDescription description = this.quest.CurrentTask.Descriptions[i];
						task.parent.SetActive(true);
						task.description.text = description.Text;

						// Only the first description flagged active gets the current task's
						// condition texts appended, each after a space.
						if(!hasActiveTask && description.IsActiveTask)
						{
							hasActiveTask = true;
							foreach (QuestSystem.QuestCondition currentCondition in quest.CurrentTask.conditions)
							{
								task.description.text += " " + currentCondition.GetAppendText();
							}
						}
					}
				}
			}
		}
	}
    private IEnumerator HideNameTagWhenReady()
    {
        // Checks once per frame until avatar.Ready is true, then hides the first NameTag found
        // under the avatar, if any.
        while (!avatar.Ready)
        {
            yield return 0;
        }
        NameTag nametag = avatar.GetComponentInChildren<NameTag>();
        if (nametag)
        {
            nametag.gameObject.SetActive(false);
        }
    }

	#endregion // Controller Methods
}
