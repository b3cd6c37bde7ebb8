using UnityEngine;
using System.Collections.Generic;


//  The object that contains the information that displays the different ingredients required for a given recipes.
public class CraftingIndexWell : MonoBehaviour {

    /// <summary>
    /// Set by CreateWell. OnClick needs it, so a well must be created before it can be clicked.
    /// </summary>
    private CraftingIndexController controller;
    public List<CraftingIngredentController> craftingIngredentControllers =  new List<CraftingIngredentController>();
    public Item.UserItem userItem;
    public UILabel ItemLabel;
    public string key = string.Empty;

    /// <summary>
    /// Builds the card from the recipe item, then fills the well from it.
    /// </summary>
    public void CreateWell(Item.UserItem item, CraftingIndexController c) {
        CraftingCard recipe = new CraftingCard(item);
        CreateWell(recipe, c);
    }

    // Displays the header panel where the icons for the various ingredients will display
    public void CreateWell(CraftingCard recipe, CraftingIndexController c)
    {
        //  key is key of the recipe item
        key = recipe.recipeItem.defn.key;

        //  Set the title of the item created (finished product)
        ItemLabel.text = recipe.item.defn.name;

        controller = c;
        userItem = recipe.recipeItem;

        //  Clear out the previous items IF changing weapon levels
        int count = 0;
        // Hides every slot first, so slots left over from a longer recipe don't stay on screen.
        for (var i = 0; i < craftingIngredentControllers.Count; i++)
        {
            craftingIngredentControllers[i].ingredentIconBackground.color = Color.clear;
            craftingIngredentControllers[i].gameObject.SetActive(false);
        }

        // Needs at least as many slots as the recipe has ingredients. Slot n shows ingredient n,
        // and every ingredient uses up a slot.
        foreach (Ingredient ingredient in recipe.ingredients)
        {
            // Show all the icons for the ingredients
            craftingIngredentControllers[count].ingredentIcon.spriteName = string.Empty;

            //  Show specific regular items as individual icons in the panel - meaning not weapons groups (item.cs)

            if (ingredient is IngredientItem)
            {
                craftingIngredentControllers[count].gameObject.SetActive(true);
                craftingIngredentControllers[count].ingredentIconBackground.gameObject.SetActive(true);
                craftingIngredentControllers[count].SetIngredient(ingredient);
            }


            //  Weapon ingredients display as specific weapon currency/quest items
            //  These are not the purchaseable weapon groupings, those show on store/shop pages
            //  Look for IngredientItemType
            if (ingredient is IngredientItemType)
            {
                craftingIngredentControllers[count].gameObject.SetActive(true);
                craftingIngredentControllers[count].ingredentIconBackground.gameObject.SetActive(true);
                string type = (ingredient as IngredientItemType).itemType;
                craftingIngredentControllers[count].ingredentIcon.spriteName = ItemTypeToSpriteName(type);
            }


            //  aether cost
            if (ingredient is IngredientAether)
            {
                craftingIngredentControllers[count].gameObject.SetActive(true);
                craftingIngredentControllers[count].ingredentIconBackground.gameObject.SetActive(true);

                Debug.Log("setting as aether state == " + ingredient.PlayerHas());

                // Set the aether
                craftingIngredentControllers[count].ingredentIcon.spriteName = "UI_HUD_AetherIcon";
                // The icon colour shows whether the player has enough aether.
                craftingIngredentControllers[count].SetItemAvailability(ingredient.PlayerHas());

            }
            count++;
        }
    }

    //  Super simple -- take the static xml item type and digitally correlates the image
    private string ItemTypeToSpriteName(string type)
    {
       // An unknown type returns null, which leaves the icon blank. This table is duplicated in
       // CraftingIngredentController, so the two must change together.
       switch(type) {
			case "Hammer": 		return "UI_CRF_WPN_Hammer";
			case "Dueling" :	return "UI_CRF_WPN_Dueling";
			case "Pistol"  : 	return "UI_CRF_WPN_Pistol";
			case "Rifle"   :    return "UI_CRF_WPN_Rifle";
			case "Gauntlet":    return "UI_CRF_WPN_Gauntlet";
			default:
            Debug.LogError("ItemType not accounted for - no image will show for item weapon");
            return null;
		}
    }

    private void OnClick()
    {
        Debug.Log("Click event " + key);

        // The recipe key must be present in FocusPointsIndex. Turning on the focus point's
        // UICenterOnChild centres the recipe view there.
        GameObject focusPoint = controller.recipePageMasterController.FocusPointsIndex[key];
        focusPoint.GetComponent<UICenterOnChild>().enabled = true;
    }
}
