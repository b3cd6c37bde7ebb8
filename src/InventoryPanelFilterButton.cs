/*
 * One filter tab. InventoryPanelFilter assigns its category and icon, and pressing the tab hands
 * that category back to the filter so the bar scrolls to it.
 */
using UnityEngine;

public class InventoryPanelFilterButton : MonoBehaviour 
{
	public InventoryPanelFilter filter;
	public UISprite sprite;
	public UIButton button;

	Item.ItemCategory category;

	public void SetCategory(Item.ItemCategory category, string spriteName)
	{
		this.category = category;
		sprite.spriteName = spriteName;
		button.enabled = true;
	}

	public void SetFilterToCategory()
	{
		filter.SetToCategory(category);
	}
}
