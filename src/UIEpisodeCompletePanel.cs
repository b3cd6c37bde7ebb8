/*
 * Game panel that hides the HUD while it is shown. When populated for an episode, it instantiates
 * the prefab registered for that episode's code as its own child.
 */
using BaseCode.Extensions;
using System.Collections.Generic;
using UnityEngine;

public class UIEpisodeCompletePanel : UIGamePanel
{
    [SerializeField]
    private List<EpisodeCodeAndObject> subpanels;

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
        // look up in the panels with the code
        Debug.Log("Populating episode complete panel with episode " + episode.Code);
        // Find returns the first entry whose code matches, or null when none does.
        var panel = subpanels.Find((e) => e.Code == episode.Code);
        if(panel != null && panel.Obj != null)
        {
            var go = GameObject.Instantiate(panel.Obj) as GameObject;
            go.transform.SetParent(this.transform);
            // SetParent keeps world scale by changing local scale, so local scale is reset to one
            // afterwards.
            go.transform.localScale = Vector3.one;
        }
        else
        {
            throw new System.NotImplementedException();
        }
    }
}
