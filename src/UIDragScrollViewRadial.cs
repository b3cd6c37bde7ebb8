using UnityEngine;

/// <summary>
/// Put on an item of the radial inventory bar: dragging it turns the wheel, unless the drag has
/// picked the item up out of the bar.
/// </summary>
public class UIDragScrollViewRadial : MonoBehaviour
{
	public ScrollViewRadial scrollView;

	void Start()
	{
		if (scrollView == null)
		{
			scrollView = GetComponentInParent<ScrollViewRadial>();
		}
	}

	void OnDrag(Vector2 delta)
	{
		if (!enabled || scrollView == null)
		{
			return;
		}
		InventoryPanelTouchManager manager = InventoryPanelTouchManager.Instance;
		if (manager.IsItemSelected && !manager.SelectedByClick)
		{
			return;
		}
		scrollView.Drag(delta);
	}
}
