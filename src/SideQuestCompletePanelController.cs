/*
 * Fills the shared side quest panel, then replaces the description with the quest's completion
 * text. It plays the completion stinger and, when the quest has a giver, that giver's
 * quest-complete dialogue line.
 */
using UnityEngine;

public class SideQuestCompletePanelController : SideQuestPanelController
{
    private const string dialogueSoundKey = "SND_Dialogue_{0}_QuestComplete";

    public override void Populate(QuestSystem.Quest quest)
    {
        base.Populate(quest);
        labelQuestDescription.text = quest.CompleteText;
		AR_AudioManager.Instance.StartCoroutine(AR_AudioManager.Instance.PlayUIMusicStinger("StingerQuestCompletion", 2.0f));

        if (!string.IsNullOrEmpty(quest.GiverKey))
        {
            AR_AudioManager.Instance.RequestAndPlaySound(string.Format(dialogueSoundKey, quest.GiverKey), this.transform, 1f, 0.4f);
        }
    }
}
