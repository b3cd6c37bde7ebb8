/*
 * Game panel that shows or hides its resistance and crafting links each frame to match the HUD.
 * One link follows the academy element's enabled state, the other whether the HUD crafting button
 * is showing.
 */
using UnityEngine;
using BaseCode.Extensions;

/// <summary>
/// Panel containing the crafting menu on Crafting Floor
/// </summary>
public class UIMenuController : UIGamePanel
{
    public GameObject ResistanceLink;
    public GameObject CraftingLink;

    /// <summary>
    /// Called every frame
    /// </summary>
    private void Update()
    {
        var showResistance = UIGamePanelManager.Instance.TheHUD.IsElemEnabled(HUDElement.Acadamy);
        if (ResistanceLink)
        {
            ResistanceLink.SetActive(showResistance);
        }

        if(CraftingLink != null)
        {
            // Assumes the HUD crafting button carries a UIHUDElement component.
            var hudShowCrafting = UIGamePanelManager.Instance.TheHUD.UICraftingButton.GetComponent<UIHUDElement>().isShowing;
            if(hudShowCrafting)
            {
                CraftingLink.SetActive(true);
            }
            else
            {
                CraftingLink.SetActive(false);
            }
        }
    }
}
