/*
 * Unequips the configured slot on the wardrobe panel when something is dropped on this object or a
 * press on it is released; Start only warns if the panel is unassigned.
 */
using UnityEngine;

public class WardrobeUnequipper : MonoBehaviour
{

    public AvatarConfig.EquipableSlots SlotType;
    public WardrobeManagerPanel uiCustomizerPanel;

    // Use this for initialization
    void Start()
    {
        if (uiCustomizerPanel == null)
        {
            Debug.LogWarning("uicustomizerpanel not assigned, check inspector");
        }
    }

    void OnDrop()
    {
        Unequip();
    }

    void OnPress(bool isPressed)
    {
        if (isPressed == false)
            Unequip();
    }

    public void Unequip()
    {
        uiCustomizerPanel.UnequipItem(SlotType);
    }
}
