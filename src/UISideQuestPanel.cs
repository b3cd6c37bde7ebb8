/*
 * Shows a newly offered side quest. It restarts the intro tween, stores the quest, fills the title
 * and intro text, loads the giver's NPC, starts the task list and rewards, then plays the giver's
 * issue line when a giver key is set. Hiding refreshes the HUD side-quest icons.
 */
using System.Collections.Generic;
using QuestSystem;
using UnityEngine;

public class UISideQuestPanel : UIGamePanel
{
	private const string dialogueSoundKey = "SND_Dialogue_{0}_QuestIssued";
	public UITweener tweenOn;
	public UILabel QuestTitleLabel;
	public UILabel QuestDescLabel;
	protected Quest quest;
	public VisualAvatar avatar;
	public UIQuestTaskManager taskManager;
	public UIQuestRewardsManager rewardsManager;

	public virtual void Initialise(Quest quest)
	{
		// Tween in
		tweenOn.ResetToBeginning();
		tweenOn.enabled = true;

		// Every Populate step reads this field, so it must be set before Populate runs.
		this.quest = quest;
		Populate();

		if (!string.IsNullOrEmpty(quest.GiverKey))
		{
			AR_AudioManager.Instance.RequestAndPlaySound(string.Format(dialogueSoundKey, quest.GiverKey),
				transform, 1, 0.2f);
		}
	}

	void Populate()
	{
		PopulateWithData();
		PopulateWith3DNPC();
		PopulateWithTasks();
		PopulateWithRewards();
	}

	void PopulateWithData()
	{
		QuestTitleLabel.text = quest.name;
		QuestDescLabel.text = quest.InitialText;
	}

	void PopulateWith3DNPC()
	{
		if (quest.GiverKey == null)
		{
			return;
		}

		avatar.ChangeNpc("Bundle:" + quest.GiverKey);
		StartCoroutine(HideNameTagWhenReady());
	}

	void PopulateWithTasks()
	{
		taskManager.Populate(quest);
	}

	public void PopulateWithRewards()
	{
		rewardsManager.Populate(quest.rewards);
	}

	public override void Hide()
	{
		base.Hide();
		UIGamePanelManager.Instance.TheHUD.UIQuestIcons.PopulateSideQuests();
	}

	System.Collections.IEnumerator HideNameTagWhenReady()
	{
		// Waits one frame at a time for the avatar, then hides its name tag so that only the model
		// shows.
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
}
