/*
 * Forwards NGUI press, drag and scroll events on a bar item to the InventoryPanelTouchManager
 * singleton, marking itself as the selected item on press and passing the current touch ID.
 */
using UnityEngine;

public class UIInventoryBarItem : MonoBehaviour {

	public UITexture item;
	public UISprite frame;
	public UILabel itemCount;
	public UISprite countFrame;

	/// <summary>
	/// Filled lazily from the sibling UIUserItem the first time the property is read.
	/// </summary>
	private UIUserItem uiUserItem = null;
	public UIUserItem UIUserItem
	{
		get
		{
			if(uiUserItem == null)
				uiUserItem = GetComponent<UIUserItem>();
			return uiUserItem;
		}
	}

	private InventoryPanelTouchManager manager
	{
		get
		{
			return InventoryPanelTouchManager.Instance;
		}
	}

	private void OnPress(bool down)
	{
		manager.selectedBarItem = this;
		manager.OnPressItem (down, UICamera.currentTouchID);
	}

	private void OnDrag(Vector2 amount)
	{
		manager.OnDragItem (amount, UICamera.currentTouchID);
	}

	void OnScroll(float delta) {
		manager.OnScroll(delta);
	}
}
