/*
 * Acts as a drop target over the avatar: when a selected inventory item of the clothes category is
 * dropped here, it is passed to the wardrobe panel's ChangeAvatar. Presses only log the selected
 * item's key. Start falls back to the nearest parent WardrobeManagerPanel when none was set in the
 * inspector.
 */
using UnityEngine;
using Item;


public class UIAvatarCustomizationTouchReciever : MonoBehaviour
{
    public WardrobeManagerPanel uiCustomizerPanel;

    void Start()
    {
        if (uiCustomizerPanel == null)
        {
            Debug.LogWarning("uicustomizerpanel not assigned, check inspector");
            uiCustomizerPanel = GetComponentInParent<WardrobeManagerPanel>();
        }
    }
    void OnPress(bool isPressed)
    {
        Debug.Log("Press event occurs on collider");
        if (!InventoryPanelTouchManager.Instance.IsItemSelected)
        {
            return;
        }
        UserItem item = InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem;
        Debug.Log(item.defn.key);
    }

    void OnDrop(GameObject go)
    {
        if (!InventoryPanelTouchManager.Instance.IsItemSelected)
        {
            return;
        }
        Item.UserItem item = InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem;
        // Items of any other category, such as dye packs, are ignored here.
        if (item.defn.category == ItemCategory.Clothes)
        {
            uiCustomizerPanel.ChangeAvatar(item);
            return;
        }
    }
}
