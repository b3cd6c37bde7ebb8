/*
 * Shows a finished side quest. It restarts the intro tween, stores the quest, then fills the title
 * and completion text, loads the giver's NPC model, lists the rewards, plays a stinger plus the
 * giver's completion line, and shows the seal. Hiding refreshes the HUD's side-quest icons.
 */
using System.Collections.Generic;
using QuestSystem;
using UnityEngine;

public class UISideQuestCompletePanel : UIGamePanel
{
	private const string dialogueSoundKey = "SND_Dialogue_{0}_QuestComplete";
	public UITweener tweenOn;
	public UILabel QuestTitleLabel;
	public UILabel QuestDescLabel;
	public UISprite completeSeal;
	protected Quest quest;
	public VisualAvatar avatar;
	public UIQuestRewardsManager rewardsManager;

	void PopulateWithSeal()
	{
		completeSeal.gameObject.SetActive(true);
	}

	void PlayClearedSound()
	{
		AR_AudioManager.Instance.StartCoroutine(AR_AudioManager.Instance.PlayUIMusicStinger(
			"StingerQuestCompletion",
			2,
			0f));

		if (!string.IsNullOrEmpty(quest.GiverKey))
		{
			// The giver key fills the key template, so giver Guard plays
			// SND_Dialogue_Guard_QuestComplete.
			AR_AudioManager.Instance.RequestAndPlaySound(string.Format(dialogueSoundKey, quest.GiverKey),
				transform, 1, 0.4f);
		}
	}

	public void Initialise(Quest quest)
	{
		tweenOn.ResetToBeginning();
		tweenOn.enabled = true;

		this.quest = quest;
		Populate();
	}

	void Populate()
	{
		PopulateWithData();
		PopulateWith3DNPC();
		PopulateWithRewards();
		PlayClearedSound();
		PopulateWithSeal();
	}

	void PopulateWithData()
	{
		QuestTitleLabel.text = quest.name;
		QuestDescLabel.text = quest.CompleteText;
	}

	void PopulateWith3DNPC()
	{
		// Only null is checked here, so an empty giver key still reaches ChangeNpc as "Bundle:".
		if (quest.GiverKey == null)
		{
			return;
		}

		avatar.ChangeNpc("Bundle:" + quest.GiverKey);
		StartCoroutine(HideNameTagWhenReady());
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
		// Polls once per frame until the avatar is ready, then hides its name tag if it has one.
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
