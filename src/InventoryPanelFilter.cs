/*
 * Drives the inventory bar's category filter. A tongue panel tweens open and closed, and on
 * opening its buttons are rebuilt to show one per category present in the bar's filtered items.
 * Choosing a category closes the tongue and asks the bar controller to scroll to that type.
 * Buttons are filled in item order, so the first item of each category decides that category's
 * button slot.
 */
using UnityEngine;
using System.Linq;

public class InventoryPanelFilter : MonoBehaviour
{
	/// <summary>
	/// For managing any filtering functionality found within the inventory bar.
	/// </summary>
	public InventoryPanelFilterButton[] buttons;

	public UIInventoryBarController inventoryBarController;

	public TweenPosition tweenTongue;
	public UISprite Arrow;

	/// <summary>
	/// Tracks open state separately from the tween; ToggleTongue flips both together.
	/// </summary>
	bool tongueOpen = false;

	System.Collections.Generic.List<Item.ItemCategory> categories = new System.Collections.Generic.List<Item.ItemCategory>();

	// Use this for initialization
	void Start ()
	{
		CheckWhatFiltersShouldBeAvailable();
	}

	public void ToggleTongue()
	{
		tweenTongue.Toggle();
		AR_AudioManager.Instance.PlayUIAudio("InventoryFilter");
		tongueOpen = !tongueOpen;
		if(tongueOpen)
		{
			// The button list is refreshed only when the tongue opens.
			Arrow.spriteName = "UI_HUD_TAB_IconDown";
			CheckWhatFiltersShouldBeAvailable();
		}
		else
		{
			Arrow.spriteName = "UI_HUD_TAB_IconUp";
		}
	}

	// Will close the tongue if its open, also pointless to close it while the tween is still active
	public void CloseTongue()
	{
		if(tongueOpen && tweenTongue.value == tweenTongue.to)
		{
			ToggleTongue();
		}
	}

	public bool CheckWhatFiltersShouldBeAvailable()
	{
		// count is the index of the last button assigned, so -1 means none; the return value tells
		// whether any filter is available.
		int count = -1;
		categories.Clear();
		//turn off everything first
		for(int i = 0; i < buttons.Length; ++i)
		{
			buttons[i].gameObject.SetActive(false);
		}

		//turn on those that we have
		for(int i = 0; i < inventoryBarController.FilteredItems.Count; ++i)
		{
			// Stops once every button is in use. Example: with 5 buttons, count reaches 4 at the
			// fifth category and the next pass breaks.
			if(count >= buttons.Length - 1) break;
			Item.ItemCategory itemCategory = inventoryBarController.FilteredItems[i].defn.category;
			string spriteName = GetCategorySprite(itemCategory);
			// Categories without a tab icon are skipped, and each category gets only one button.
			if(spriteName != string.Empty && !categories.Contains(itemCategory))
			{
				++count;
				categories.Add(itemCategory);
				buttons[count].gameObject.SetActive(true);
				buttons[count].SetCategory(itemCategory, spriteName);
			}
		}

		return count > -1;
	}

	public void SetToCategory(Item.ItemCategory category)
	{
		if( UIGamePanelManager.Instance.TheHUD.Mode == HUDMode.Crafting )
		{
			UICraftingPanel craftPanel = UIGamePanelManager.Instance.GetPanel<UICraftingPanel>( true);
			if( craftPanel != null)
			{
			}
		}
		if(tongueOpen)
		{
			ToggleTongue();
		}
		// The tongue is closed before the scroll request is made.
		inventoryBarController.ScrollToType(category);
	}

	/// <summary>
	/// Maps the five filterable categories to tab icons; any other category yields an empty string,
	/// which the button rebuild treats as not filterable.
	/// </summary>
	private string GetCategorySprite(Item.ItemCategory category)
	{
		switch (category) 
		{
			case Item.ItemCategory.Useable:
				return "UI_HUD_TAB_IconItems";
			case Item.ItemCategory.Weapon:
				return "UI_HUD_TAB_IconWeapons";
			case Item.ItemCategory.Clothes:
				return "UI_HUD_TAB_IconCostumes";
			case Item.ItemCategory.DyePack:
				return "UI_HUD_TAB_IconDyes";
			case Item.ItemCategory.Functional:
				return "UI_HUD_TAB_IconKey";
			default:
				return string.Empty;
		}
	}
}
