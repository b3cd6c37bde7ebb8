using UnityEngine;

/// <summary>
/// Turns presses and drags on the inventory bar's items into a held item. Dragging an item up out
/// of the bar picks it up until it is dropped; pressing and releasing an item without dragging
/// selects it by click until it is used, clicked again or deselected. Horizontal drags are left to
/// the bar's radial scroll view.
/// </summary>
public class InventoryPanelTouchManager : MonoBehaviour
{
	// Pixels of upward drag before an item leaves the bar.
	public float dragSelectThreshold = 20f;

	// Momentum of one slot on the radial bar, as the bar controller uses it.
	private const float ScrollMomentum = 0.28f;

	// The held item's icon; it follows the pointer (LockToMousePosition) while shown.
	public UITexture heldIcon;

	[SerializeField]
	private UIInventoryBarController _controller;

	private static InventoryPanelTouchManager instance;

	private UIInventoryBarItem selectedItem;
	private UIInventoryBarItem pressedItem;
	private int pressedTouchId;
	private Vector2 pressedDragTotal;
	private bool pressedWasSelected;
	private int dropFrame = -1;

	public static InventoryPanelTouchManager Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType(typeof(InventoryPanelTouchManager)) as InventoryPanelTouchManager;
				if (instance == null)
				{
					instance = new GameObject("InventoryPanelTouchManager").AddComponent<InventoryPanelTouchManager>();
				}
			}
			return instance;
		}
	}

	/// <summary>
	/// The HUD's inventory bar, unless the scene wires another one.
	/// </summary>
	public UIInventoryBarController controller
	{
		get
		{
			if (_controller == null && UIGamePanelManager.Instance != null && UIGamePanelManager.Instance.TheHUD != null)
			{
				_controller = UIGamePanelManager.Instance.TheHUD.UIInventory;
			}
			return _controller;
		}
	}

	/// <summary>
	/// The bar item that was pressed last; each bar item sets itself here on press.
	/// </summary>
	public UIInventoryBarItem selectedBarItem { get; set; }

	public UIInventoryBarItem SelectedItem
	{
		get { return selectedItem; }
	}

	public bool Selected { get; private set; }

	public bool SelectedByClick { get; private set; }

	/// <summary>
	/// True while an item is held and it still shows a user item.
	/// </summary>
	public bool IsItemSelected
	{
		get
		{
			return Selected && selectedItem != null && selectedItem.UIUserItem != null && selectedItem.UIUserItem.UserItem != null;
		}
	}

	public bool isShowingItemInfo { get; set; }

	public bool showingUIDescriptionPanel
	{
		get { return isShowingItemInfo; }
	}

	void Awake()
	{
		if (instance == null)
		{
			instance = this;
		}
		if (heldIcon != null)
		{
			heldIcon.gameObject.SetActive(false);
		}
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// A dragged item is let go one whole frame after its release, so that whatever it was
	/// dropped on can still read it in its next Update.
	/// </summary>
	void LateUpdate()
	{
		if (dropFrame >= 0 && Time.frameCount > dropFrame)
		{
			dropFrame = -1;
			if (Selected && !SelectedByClick)
			{
				Deselect();
			}
		}
	}

	public void OnPressItem(bool down, int touchId)
	{
		if (down)
		{
			pressedItem = selectedBarItem;
			pressedTouchId = touchId;
			pressedDragTotal = Vector2.zero;
			pressedWasSelected = Selected && SelectedByClick && selectedItem == pressedItem;
			return;
		}

		if (touchId != pressedTouchId || pressedItem == null)
		{
			return;
		}

		UIInventoryBarItem released = pressedItem;
		pressedItem = null;

		if (Selected && !SelectedByClick)
		{
			// The end of a drag: the item is dropped.
			dropFrame = Time.frameCount;
			return;
		}

		// A press that opened the item's description is no selection.
		if (isShowingItemInfo)
		{
			return;
		}

		if (pressedWasSelected)
		{
			Deselect();
		}
		else
		{
			Select(released, true);
		}
	}

	public void OnDragItem(Vector2 delta, int touchId)
	{
		if (pressedItem == null || touchId != pressedTouchId || (Selected && !SelectedByClick))
		{
			return;
		}

		pressedDragTotal += delta;
		if (pressedDragTotal.y > dragSelectThreshold && pressedDragTotal.y > Mathf.Abs(pressedDragTotal.x))
		{
			Select(pressedItem, false);
		}
	}

	/// <summary>
	/// The mouse wheel over the bar turns it by one slot, unless that way is blocked.
	/// </summary>
	public void OnScroll(float delta)
	{
		if (controller == null || controller.isLocked || controller.scrollViewRadial == null || delta == 0f)
		{
			return;
		}

		ScrollViewRadial scrollView = controller.scrollViewRadial;
		if (delta > 0f && scrollView.restrictClockwiseMovement || delta < 0f && scrollView.restrictCounterClockwiseMovement)
		{
			return;
		}
		scrollView.mShouldMove = true;
		scrollView.currentMomentum = new Vector3(delta > 0f ? ScrollMomentum : -ScrollMomentum, 0f, 0f);
	}

	public void Deselect()
	{
		if (selectedItem != null && selectedItem.UIUserItem != null)
		{
			selectedItem.UIUserItem.ShowIcon();
		}
		selectedItem = null;
		Selected = false;
		SelectedByClick = false;
		dropFrame = -1;
		if (heldIcon != null)
		{
			heldIcon.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Hides the icon that follows the pointer and returns its texture, so a caller can show the
	/// held item in another form.
	/// </summary>
	public Texture HideIcon()
	{
		Texture texture = null;
		if (selectedItem != null && selectedItem.UIUserItem != null && selectedItem.UIUserItem.icon != null)
		{
			texture = selectedItem.UIUserItem.icon.mainTexture;
		}
		if (heldIcon != null)
		{
			if (texture == null)
			{
				texture = heldIcon.mainTexture;
			}
			heldIcon.gameObject.SetActive(false);
		}
		return texture;
	}

	private void Select(UIInventoryBarItem item, bool byClick)
	{
		if (item == null || item.UIUserItem == null || item.UIUserItem.UserItem == null)
		{
			return;
		}
		if (selectedItem != null && selectedItem != item)
		{
			Deselect();
		}

		selectedItem = item;
		Selected = true;
		SelectedByClick = byClick;
		dropFrame = -1;

		if (heldIcon != null)
		{
			heldIcon.mainTexture = item.UIUserItem.icon != null ? item.UIUserItem.icon.mainTexture : null;
			heldIcon.gameObject.SetActive(true);
		}
		// A dragged item leaves its slot; a clicked one stays shown in it.
		if (!byClick)
		{
			item.UIUserItem.HideIcon();
		}
	}
}
