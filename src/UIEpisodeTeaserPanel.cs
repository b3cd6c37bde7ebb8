/*
 * Teaser panel that hides the HUD while shown and restores it on hide. Populate spawns the prefab
 * configured for the episode's code under this panel at unit scale.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIEpisodeTeaserPanel : UIGamePanel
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
        Debug.Log("Populating episode teaser panel with episode " + episode.Code);

        EpisodeCodeAndObject subpanel = subpanels.Find(e => e.Code == episode.Code);
        // Each Populate adds another copy and never removes one; a missing entry or prefab throws
        // without hiding.
        if(subpanel != null && subpanel.Obj != null)
        {
            GameObject instantiatedSubPanel = Instantiate(subpanel.Obj) as GameObject;
            instantiatedSubPanel.transform.SetParent(this.transform);
            instantiatedSubPanel.transform.localScale = Vector3.one;
        }
        else
        {
            throw new NotImplementedException();
        }
    }
}
