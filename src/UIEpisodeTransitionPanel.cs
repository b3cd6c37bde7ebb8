/*
 * Episode-end panel: like the teaser, it hides the HUD while shown and spawns a per-episode prefab
 * under itself, and its button hands in the main quest and closes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIEpisodeTransitionPanel : UIGamePanel
{
    [SerializeField] private List<EpisodeCodeAndObject> subpanels;
    
    public override void Show()
    {
        base.Show();
        UIGamePanelManager.Instance.HideHUD();
    }

    public override void Hide()
    {
        UIGamePanelManager.Instance.ShowHUD();
        base.Hide();
    }

    public void Populate(Episode episode)
    {
        Debug.Log("Populating episode transition panel with episode " + episode.Code);

        EpisodeCodeAndObject subpanel = subpanels.Find(e => e.Code == episode.Code);
        if(subpanel != null && subpanel.Obj != null)
        {
            GameObject instantiatedSubPanel = Instantiate(subpanel.Obj) as GameObject;
            instantiatedSubPanel.transform.SetParent(this.transform);
            // Scale is reset after parenting because SetParent keeps world scale by default.
            instantiatedSubPanel.transform.localScale = Vector3.one;
        }
        else
        {
            // Hides first, which restores the HUD, and then throws for an episode with no prefab.
            Hide();
            throw new NotImplementedException();
        }
    }

    public void OnButtonPress_StartNextEpisode()
    {
        QuestSystem.Quest quest = QuestSystem.QuestManager.Instance.MainQuest;
        if(quest == null) 
        {
            // With no main quest, nothing is logged or handed in and the panel stays open.
            Debug.LogError("No Main quest while starting next episode in episode transition panel");
            return;
        }

        // Track next episode button pressed
        Plist ss = new Plist(){
            {"quest", quest.QuestKey}
        };
        Log.TrackEvent("EpisodeTransitionButton", ss);

        // Completion is checked before HandIn(true), and the event is logged before both.
        quest.CheckQuestCompletion();
        quest.HandIn(true);
        Hide();
    }
}
