using TeamUtility.IO;
using UnityEngine;
using System.Collections.Generic;
using QuestSystem;
using System;

/// <summary>
/// Attaches tap hints to the HUD communicator dialog and to banter dialogs shown later, only while
/// the HUD is in Normal mode.
/// </summary>
public class IntermediaryDialog : MonoBehaviour {
    private enum TutorialType { HudInteraction, BanterInteraction }

    private TutorialManager tutorialManager;
    private Dictionary<TutorialType, UIDialog> dialogs = new Dictionary<TutorialType, UIDialog>();

    private void Start() {
        if (UIGamePanelManager.Instance.TheHUD.Mode != HUDMode.Explorable)
            return;

        tutorialManager = ((TutorialManager)GetComponentInParent(typeof(TutorialManager)));

        // Runs for every panel shown. Only banter panels are attached, and only while banter
        // teaching is on.
        UIGamePanelManager.Instance.OnShow.Subscribe(panel => {
            if (UIGamePanelManager.Instance.TheHUD.Mode != HUDMode.Explorable)
                return;

            var banterPanel = panel as UIBanterPanel;
            if (banterPanel) {
                AttachToUIDialog(banterPanel.dialogUI, TutorialType.BanterInteraction);
            }
        });

        // Start dialog
        AttachToUIDialog(UIGamePanelManager.Instance.TheHUD.UICommunicator.dialogUI, TutorialType.HudInteraction);
    }

    private void AttachToUIDialog(UIDialog dialog, TutorialType type) {
        if (!IsCurrentlyTeaching(type)) {
            return;
        }

        // The old hint is removed first. Teaching is then re-checked on every node and choice, so
        // hints stop as soon as the flag turns off, even though the handlers stay subscribed.
        dialog.OnNextNode += (node) => {
            tutorialManager.RemoveTarget(true);

            if (!IsCurrentlyTeaching(type)) {
                return;
            }

            // Decide whether we're dealing with a conversation or player choice
            if (node is ExeQ.ConversationNode) {
                // See IntermediaryDialog.TriggerTutorialAnimation()
                TriggerTutorialAnimation(dialog, false);
            }
            else {
                // That way we can at least hide the current tutorial click 
                tutorialManager.RemoveTarget(true);
            }
        };

        dialog.OnPlayerChoice += () => {
            tutorialManager.RemoveTarget(true);

            if (!IsCurrentlyTeaching(type)) {
                return;
            }

            // See IntermediaryDialog.TriggerTutorialAnimation()
            TriggerTutorialAnimation(dialog, true);
        };

        // Save internally
        this.dialogs[type] = dialog;
    }

    /// <summary>
    /// Any other type counts as not teaching.
    /// </summary>
    private bool IsCurrentlyTeaching(TutorialType type) {
        switch (type) {
            case TutorialType.HudInteraction: return tutorialManager.teachingHUDInteraction;
            case TutorialType.BanterInteraction: return tutorialManager.teachingBanterInteraction;
        }

        return false;
    }

    /// <summary>
    /// Starts an animation that helps the player to pick his stuff.
    /// </summary>
    /// <param name="ignorePlayerChoices">should we ignore player choises (sets to true when calling from OnPlayerChoice())</param>
    private void TriggerTutorialAnimation(UIDialog dialog, bool ignorePlayerChoices) {
        var node = dialog.node;
        // Auto-completing phrases get no hint.
        if (node == null || dialog.phrase == null || dialog.WillAutoComplete) {
            return;
        }
        // With more than one choice, the hint waits for OnPlayerChoice.
        if (!ignorePlayerChoices && node.choices.Count > 1) {
            // User still has multiple choices, wait for next callback (OnPlayerChoice())
            return;
        }

        var border = dialog.phrase.Border;
        // The pointer is offset right of and below the border centre. Example: localSize (200, 60)
        // at scale 1 gives (100·0.75, 30·-1.1) = (75, -33).
        var offset = border.localSize / 2.0f;
        offset.x *= border.transform.lossyScale.x * 0.75f;
        offset.y *= -border.transform.lossyScale.y * 1.1f;

        tutorialManager.SetTarget(border.gameObject, true, tutorialManager.DialogHelperDelay, offset, "", true, true);

    }
}
