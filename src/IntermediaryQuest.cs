/*
 * Makes the quest icons glow while teachingQuestInteraction is set and stops once a quest is
 * clicked. Start turns the glow on at once if the communicator is enabled, or else when the
 * communicator dialog ends. ViewChange with QuestClicked clears both the flag and the glow.
 */
using TeamUtility.IO;
using UnityEngine;

public class IntermediaryQuest : MonoBehaviour {
    private const float QuestIconTapHelpDelay = 10.0f;

    public TutorialManager tutorialManager;

    private void Start() {
        if (!tutorialManager.teachingQuestInteraction) {
            return;
        }

        // Start dialog
        if (UIGamePanelManager.Instance.TheHUD.IsCommunicatorEnabled()) {
            if (tutorialManager.teachingQuestInteraction) {
                UIGamePanelManager.Instance.TheHUD.UIQuestIcons.SetQuestIconGlowColor(true);
            }
        }
        else {
            // The handler stays subscribed and re-checks the flag, so the glow is not turned back
            // on after a quest click.
            UIGamePanelManager.Instance.TheHUD.UICommunicator.dialogUI.OnDialogEnd += () => {
                if (tutorialManager.teachingQuestInteraction) {
                    UIGamePanelManager.Instance.TheHUD.UIQuestIcons.SetQuestIconGlowColor(true);
                }
            };
        }
    }

    public void ViewChange(UIQuestHUDPopup.QuestState state) {
        if (!tutorialManager.teachingQuestInteraction) {
            return;
        }

        switch (state) {
            case UIQuestHUDPopup.QuestState.QuestClicked:
                tutorialManager.teachingQuestInteraction = false;
                UIGamePanelManager.Instance.TheHUD.UIQuestIcons.SetQuestIconGlowColor(false);
                break;

            default:
                break;
        }
        
    }

    private void SetQuestIconTutorialTarget() {
        var image = UIGamePanelManager.Instance.TheHUD.UIQuestIcons.QuestIcons[0].questIcon;
        // Places the pointer one icon height below the icon, scaled by the icon's world y scale.
        var offset = Vector3.up * (-image.height) * image.transform.lossyScale.y;

        tutorialManager.SetTarget(image.gameObject, true, QuestIconTapHelpDelay, offset, "", true, true);
    }
}
