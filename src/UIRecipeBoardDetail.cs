/*
 * Fills a recipe detail popup from a recipe definition and the board widget that opened it: name,
 * description, the crafted item's icon, ingredient slots and aether cost, plus either a claim
 * button or a level-too-low marker chosen by the widget's claimable flag. Claiming adds the recipe
 * item, destroys that widget and hides the popup.
 */
using System;
using Bundles;
using Item;
using Requests;
using UnityEngine;
using System.Linq;
using System;


public class UIRecipeBoardDetail : UIGamePanel {

	Item.ItemDefn item;
	UIRecipeBoardWidget widget;
	
	public UILabel itemNameLabel;
	public UIUserItem itemUserItem;
	public UILabel itemDescriptionLabel;

	public CraftingIngredentMasterController ingredientController;


	public GameObject aetherGameObject;
	public UILabel aetherCostLabel;


	public GameObject claimButton;
	public GameObject levelTooLow;

	public void PopulateWithRecipeData(ItemDefn item, UIRecipeBoardWidget widget)
	{	
		this.widget = widget;
		this.item = item;

		itemNameLabel.text = item.name;
		
		// The icon shows the item the recipe makes, found by the recipe key with its recipe suffix
		// removed.
		var userItem = ItemManager.Instance.ItemDefinitionsToList().Find(k => k.key == ItemDefn.RemoveRecipeSuffix(item.key));
		itemUserItem.SetItemFromItemDefn(userItem, false, false, RequestType.UITextureBundleCritical);
		itemDescriptionLabel.text = item.description;
		
		if (widget.claimable)
		{
			claimButton.SetActive(true);
		}
		else
		{
			levelTooLow.SetActive(true);
		}

		SetUpIngredients(item);
	}

	void SetUpIngredients(ItemDefn item)
	{
		CraftingCard card = new CraftingCard(new UserItem(item));


		int counter = 0;

		// Only item and item-type ingredients fill slots, packed from slot 0, so there must be at
		// least as many controllers as such ingredients; the layout call still receives the full
		// ingredient count.
		foreach(Ingredient i in card.ingredients){
			if(i is IngredientItem || i is IngredientItemType){
				ingredientController.craftingIngredentControllers[counter].gameObject.SetActive(true);
				ingredientController.craftingIngredentControllers[counter].SetIngredient(i, false);
				counter++;
			}
		}


		ingredientController.PositionAndColorIngredents(card.ingredients.Count, UICraftingPanel.CraftingPageType.Standard);

		if (card.AetherCost > 0)
		{
			aetherGameObject.SetActive(true);
			aetherCostLabel.text = card.AetherCost.ToString();
			if (!card.PlayerHasAether)
			{
				aetherCostLabel.color = new Color32(146,22,22,255);
			}

			else
			{
				aetherCostLabel.color = Color.black;
			}
		}
		else
		{
			aetherGameObject.SetActive(false);
		}
	}

	public void ClaimRecipe()
	{	
		if(item == null){
			return;
		}
		string itemKey = item.key;
		ItemManager.Instance.AddItem(itemKey, 1);
		GameObject.Destroy(widget.gameObject);
		
		Hide();
	}

}
