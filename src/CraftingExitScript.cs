/*
 * Obsolete Unity component that keeps references to a crafting area and its crafting panel.
 */
using UnityEngine;
using BaseCode.Extensions;

[System.Obsolete]
public class CraftingExitScript : MonoBehaviour 
{
    public CraftingArea craftingArea;
    public UICraftingPanel uiCraftingPanel;

    private void OnClick()
    {
    }
}
