/*
 * Turns a recipe item into a crafting card by reading its XML details. The card records the item
 * the recipe produces, that item's page type, and the ingredient list, and keeps any aether
 * ingredient aside so its cost can be read. The properties answer whether the player can craft by
 * asking each ingredient. A card made with the empty constructor, or from a recipe without a
 * definition, keeps null ingredients and a null item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//  Contains all the information about what ingredients are needed for the recipe to be crafted
//  Also contains a saved instance of the recipe item (card)
[Serializable]
public class CraftingCard
{
    public Ingredient craftingCardIngredent;
    public Item.UserItem recipeItem;
    public Item.UserItem item;
    public List<Ingredient> ingredients;
    public IngredientAether aether;
    public UICraftingPanel.CraftingPageType pageType;


    public CraftingCard() { }
    public CraftingCard(Item.UserItem recipe)
    {
        // Leaves every field at its default, including ingredients.
        if( recipe.defn == null )
            return;
        XMLNode xmlNode = recipe.defn.details.GetFirstNodeOfType("recipe");
        recipeItem = recipe;
        if (xmlNode == null) {
            Debug.LogError("Terminal.  No target to build user item from. Possibly using old item from database. Trying to search for craft instead of recipe.");
            // Falls back to a "craft" node when the details contain no "recipe" node.
            xmlNode = recipe.defn.details.GetFirstNodeOfType("craft");
        }

        // The target attribute holds the key of the produced item, created with a count of 1.
        item = new Item.UserItem(xmlNode.GetString("target"), 1 );
        pageType = UICraftingPanel.TestForType(item);
        if (item != null && item.defn != null)
        {

        }
        else
        {
            Debug.Log("Item is null. ");
            return;
        }
        // Dye packs are produced three at a time.
        if (item.defn.category == global::Item.ItemCategory.DyePack) {
            item.Count = 3;
        }

        int actualLevel = 0;
        // The level is read from the recipe's own details and defaults to 0.
        if (recipe.Details != null)
            actualLevel = recipe.Details.GetInteger("actualLevel", 0);

        ingredients = new List<Ingredient>();
        // For weapons above level 0, only item-type ingredients from the XML are kept and 10
        // ITM_Cog are added. Aether is never recorded here, so AetherCost is 0 and PlayerHasAether
        // is false.
        if (item.defn.category == Item.ItemCategory.Weapon && actualLevel > 0)
        {
            foreach (XMLNode node in xmlNode.GetNodesOfType("ing"))
            {
                Ingredient ingredient = Ingredient.CreateFromXML(node);
                if (ingredient is IngredientItemType)
                    ingredients.Add(ingredient);
            }

			Item.UserItem needed = new Item.UserItem("ITM_Cog", 10);
            IngredientItem ingredient2 = new IngredientItem(needed);
            ingredients.Add(ingredient2);
        }
        else {
            foreach (XMLNode node2 in xmlNode.GetNodesOfType("ing")) {
                Ingredient ingredient3 = Ingredient.CreateFromXML(node2);
                ingredients.Add(ingredient3);
                // If several aether ingredients appear, the last one becomes the card's aether.
                if (ingredient3 is IngredientAether) {
                    aether = (ingredient3 as IngredientAether);
                }
            }
        }
    }


    public int AetherCost {
        get {
            if (aether == null)
                return 0;
            return aether.amount;
        }
    }

    public bool PlayerHasAether {
        get {
            if (aether == null)
                return false;
            return aether.PlayerHas();
        }
    }
     
    public bool PlayerHasIngredients {
        get {
            // Stops at the first missing ingredient; an empty list yields true.
            foreach (Ingredient ingredient in ingredients) {
                if (!ingredient.PlayerHas())
                    return false;
            }
            return true;
        }
    }

    public bool Validate(Dictionary<string, Item.UserItem> itemsUsed) {
        return true;
    }
}
