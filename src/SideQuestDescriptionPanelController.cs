/*
 * Fills the shared side quest panel and sets the description to the quest's initial text. When the
 * quest has a giver, it plays the giver's quest-issued line, with GiverKey filling the key's
 * placeholder.
 */
using UnityEngine;

public class SideQuestDescriptionPanelController : SideQuestPanelController
{
    private const string dialogueSoundKey = "SND_Dialogue_{0}_QuestIssued";

    public override void Populate(QuestSystem.Quest quest)
    {
        base.Populate(quest);
        labelQuestDescription.text = quest.InitialText;

        if (!string.IsNullOrEmpty(quest.GiverKey))
        {
            AR_AudioManager.Instance.RequestAndPlaySound(string.Format(dialogueSoundKey, quest.GiverKey), this.transform, 1f, 0.2f);
        }
    }
}
