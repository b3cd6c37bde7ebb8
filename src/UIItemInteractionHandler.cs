using Item;
using UnityEngine;

/// <summary>
/// Opens an item description panel when a secondary action occurs while this item is pressed.
/// </summary>
public class UIItemInteractionHandler : MonoBehaviour {
    public UIItemDescriptionPanel panel;
    private UserItem userItem;
    private bool isDown;

    // Use this for initialization
    void Start () {
        userItem = GetComponent<UIUserItem>().UserItem;
    }
	
	// Update is called once per frame
	void Update () {
	    // Checked both here and in OnPress, so the panel opens whichever one sees the secondary
	    // action first. The null check allows only one panel at a time.
	    if (InputManager.Instance.HasSecondaryActionOccurred()) {
	        if (panel == null && isDown) {
	            Show();
	        }
	    }
	}

    private void OnPress(bool isDown) {
        this.isDown = isDown;
        if (InputManager.Instance.HasSecondaryActionOccurred()) {
	        if (panel == null && isDown) {
	            Show();
	        }
	    }
    }

    void OnHide() {
        InventoryPanelTouchManager.Instance.isShowingItemInfo = false;
        // Clearing the panel allows it to be shown again.
        panel = null;
    }

    void Show() {
        // Read again: a reused widget (an inventory bar cog) may show another item since Start.
        userItem = GetComponent<UIUserItem>().UserItem;
        panel = UIGamePanelManager.Instance.Show<UIItemDescriptionPanel>();
        panel.Populate(userItem.defn);
        panel.OnHide = OnHide;
        InventoryPanelTouchManager.Instance.isShowingItemInfo = true;
    }
}
