/*
 * Forwards NGUI scroll-wheel deltas received on this object to the inventory panel touch manager.
 */
using UnityEngine;

public class InventoryBarScroller : MonoBehaviour 
{
	void OnScroll(float delta)
	{
		InventoryPanelTouchManager.Instance.OnScroll(delta);
	}
}
