/*
 * Shows the player's craftable recipes as a scrolling set of NGUI pages built from the player's
 * inventory. A ShowRecipes call picks a subcategory (or several), AddItemsToFilter turns it into a
 * sorted list of recipe items in FilteredSource, and CreateItems starts a coroutine that
 * instantiates one page per entry into the table. Each page is set up by its RecipePageController,
 * announced through recipePageCreated and kept in items, so ClearItems and the two Assess methods
 * can reach it later. ClearItems should run before a rebuild, since CreateItems only adds pages.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class RecipePageMasterController : MonoBehaviour
{

    public GameObject craftingIndexController;
    public GameObject PageStandard;
    public GameObject PageWeapons;
    public GameObject PageClothes;
    public GameObject PageSpecialClothes;
    public GameObject PageGreatEngineer;
    public GameObject PlaceHolderParypusSheet;
    public GameObject FocusPoint;
    int distanceBetweenPositions = 50;

    public List<Item.UserItem> Source;
    public List<Item.UserItem> FilteredSource;
    public List<GameObject> items;
    public GameObject table;
    public UICraftingPanel UICP;
    public Dictionary<string, GameObject> FocusPointsIndex = new Dictionary<string, GameObject>();
    public string SubCategory = String.Empty;
    public delegate void RecipeCreated(RecipePageController page);
    /// <summary>
    /// Starts with an empty handler so CreateElement can raise it even when nothing has subscribed.
    /// </summary>
    public event RecipeCreated recipePageCreated = delegate { };

    private bool viewingWeapons = false;

    /// <summary>
    /// Rebuilds only when the last category shown was "Weapons"; for any other SubCategory the call
    /// does nothing.
    /// </summary>
    public void RefreshRecipes()
    {
        if (SubCategory == "Weapons")
        {
            this.ClearItems();
            this.AddItemsToFilter(SubCategory);
            this.CreateItems();
        }
    }

    /// <summary>
    /// Remembers the category so RefreshRecipes can rebuild it later; it appends pages and does not
    /// clear existing ones first.
    /// </summary>
    public void ShowRecipes(string recipes)
    {
        SubCategory = recipes;

        this.AddItemsToFilter(recipes);
        this.CreateItems();
    }

    /// <summary>
    /// Builds one combined list from every category whose count is above zero, e.g. {"Clothes":2,
    /// "DyePack":0} shows only clothing recipes.
    /// </summary>
    public void ShowRecipes(Dictionary<string, int> NonMajorRecipes)
    {
        this.ClearItems();

        List<Item.UserItem> combined = new List<Item.UserItem>();

        foreach (var item in NonMajorRecipes)
        {
            if (item.Value > 0)
            {
                this.AddItemsToFilter(item.Key);
                // AddRange copies the current entries, so the next AddItemsToFilter call resetting
                // FilteredSource does not empty combined.
                combined.AddRange(FilteredSource);
            }
        }

        FilteredSource = combined;
        // Each per-category list was already sorted, so the merged list is sorted again as a
        // whole.
        FilteredSource.Sort(new SortMethod());
        this.CreateItems();
    }

    /// <summary>
    /// Reloads Source from ItemManager on every call, then fills FilteredSource from the
    /// subcategories that make up the named group; any name not listed is used as a single
    /// subcategory.
    /// </summary>
    private void AddItemsToFilter(string s)
    {
        Source = Item.ItemManager.Instance.UserItemsToList();

        FilteredSource.Clear();

        switch (s)
        {
            case "Clothes":
                FilteredSource.AddRange(Item.ItemManager.FilterUserItemsBySubcategory(Source, "Mask"));
                FilteredSource.AddRange(Item.ItemManager.FilterUserItemsBySubcategory(Source, "Hat"));
                FilteredSource.AddRange(Item.ItemManager.FilterUserItemsBySubcategory(Source, "Body"));
                break;

            case "DyePack":
                FilteredSource.AddRange(Item.ItemManager.FilterUserItemsBySubcategory(Source, "DyePack"));
                break;

            case "Items":
                FilteredSource.AddRange(Item.ItemManager.FilterUserItemsBySubcategory(Source, "Useable"));
                FilteredSource.AddRange(Item.ItemManager.FilterUserItemsBySubcategory(Source, "Functional"));
                break;

            case "Weapons":
                FilteredSource.AddRange(Item.ItemManager.FilterUserItemsBySubcategory(Source, "Hammer"));
                FilteredSource.AddRange(Item.ItemManager.FilterUserItemsBySubcategory(Source, "Dueling"));
                FilteredSource.AddRange(Item.ItemManager.FilterUserItemsBySubcategory(Source, "Rifle"));
                FilteredSource.AddRange(Item.ItemManager.FilterUserItemsBySubcategory(Source, "Pistol"));
                FilteredSource.AddRange(Item.ItemManager.FilterUserItemsBySubcategory(Source, "Gauntlet"));
                break;

            case "Recipes":
                // Takes the whole inventory; the category filter below still narrows it down to
                // recipes.
                FilteredSource = Item.ItemManager.Instance.UserItemsToList();
                break;
            default:
                FilteredSource.AddRange(Item.ItemManager.FilterUserItemsBySubcategory(Source, s));
                break;
        }

        // Runs for every case, so only items in the Recipe category ever reach the pages.
        FilteredSource = Item.ItemManager.FilterUserItemsByCategory(FilteredSource, Item.ItemCategory.Recipe);

        FilteredSource.Sort(new SortMethod());
    }


    void BuildListOfInventoryItems()
    {
        Source = Item.ItemManager.Instance.UserItemsToList();

        CreateItems();
    }
    public void ClearSource()
    {
        this.SetSource(new List<Item.UserItem>());
    }

    public void SetSource(Item.UserItem item)
    {
        this.SetSource(new List<Item.UserItem>() { item });
    }

    public void SetSource(List<Item.UserItem> source)
    {
        this.Source = source;
        this.CreateItems();
    }

    /// <summary>
    /// All pages are created and the table repositioned before the single yield, so the whole build
    /// happens in the frame the coroutine starts; the view then centers on the first page.
    /// </summary>
    private IEnumerator BuildOutElemnts()
    {
        for (int i = 0; i < FilteredSource.Count; i++)
        {
            CreateElement(FilteredSource[i], i);

            table.GetComponent<UITable>().Reposition();
        }
        if (items.Count > 0)
        {
            GetComponentInChildren<UICenterOnChild>().CenterOn(items[0].transform);
        }

        yield return null;
    }

	/// <summary>
	/// A null FilteredSource means nothing has been filtered yet, so no build is started.
	/// </summary>
	private void CreateItems()
    {
        if (FilteredSource == null)
        {
            return;
        }

        StartCoroutine(BuildOutElemnts());
    }


    /// <summary>
    /// Skips items without a definition; pos is the index in FilteredSource and only sets the
    /// object's name.
    /// </summary>
    private void CreateElement(Item.UserItem item, int pos)
    {

        if (item == null || item.defn == null)
        {
            return;
        }

        GameObject go = ReturnPage(item);

        if (go == null)
        {
            Debug.LogError("The UserItem: " + item + " ran into issues during construction. Check that it has a target.   Skipping build on this object.");
            return;
        }

        // Index 3 gives "D Crafting Page  ", index 27 gives "ZB Crafting Page  ".
        go.name = ReturnLetterFromNumber(pos) + " Crafting Page  ";

        RecipePageController rpc = go.GetComponent<RecipePageController>();

        // The card is filled before the craftable check so that check runs on the item just
        // assigned.
        rpc.GenerateCraftCard(item, UICP);

        rpc.CheckCraftableStatus();

        recipePageCreated(rpc);

        ObjectExtensions.AddChild(table.transform, go.transform, true);
        table.GetComponent<UITable>().Reposition();

        // Tracking the page here is what lets ClearItems destroy it and the Assess methods update
        // it.
        items.Add(go);
    }

    /// <summary>
    /// Reads the recipe's target and amount (1 when absent) and picks the page prefab from the type
    /// of the item it crafts, not of the recipe itself.
    /// </summary>
    GameObject ReturnPage(Item.UserItem i)
    {
        XMLNode node = i.defn.details.GetFirstNodeOfType("recipe");

        // Older items describe their recipe in a "craft" node
        if (node == null)
        {
            node = i.defn.details.GetFirstNodeOfType("craft");
            Debug.LogError("Getting item details looking for craft type possibly old item " + i.defn.key);

        }

        i = new Item.UserItem(node.GetString("target"), node.GetInteger("amount", 1));

        UICraftingPanel.CraftingPageType type = UICraftingPanel.TestForType(i);

        // Checked in this order, a target matching none of the four types gets the standard page.
        if (type == UICraftingPanel.CraftingPageType.GreatEngineer)
        {
            GameObject greatEngineerRecipe = Instantiate(PageGreatEngineer) as GameObject;

            return greatEngineerRecipe;

        }

        if (type == UICraftingPanel.CraftingPageType.SpecialClothes)
        {
            GameObject specialClothesRecipe = Instantiate(PageSpecialClothes) as GameObject;

            return specialClothesRecipe;

        }

        if (type == UICraftingPanel.CraftingPageType.Clothes)
        {

            GameObject clothesRecipe = Instantiate(PageClothes) as GameObject;

            return clothesRecipe;

        }

        if (type == UICraftingPanel.CraftingPageType.Weapons)
        {
            GameObject weaponsRecipe = Instantiate(PageWeapons) as GameObject;

            return weaponsRecipe;

        }

        //backup

        GameObject standardRecipe = Instantiate(PageStandard) as GameObject;

        return standardRecipe;
    }

    /// <summary>
    /// Past the alphabet each full 26 adds a leading Z: 25 gives "Z", 26 gives "ZA", 52 gives
    /// "ZZA", so names compare alphabetically in the same order as their indexes.
    /// </summary>
    private string ReturnLetterFromNumber(int index)
    {
        string ReturnLetter = string.Empty;


        if (index >= "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Length)
        {
            for (int i = 0; i < index / "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Length; i++)
            {
                ReturnLetter += "Z";
            }
        }

        ReturnLetter += "ABCDEFGHIJKLMNOPQRSTUVWXYZ"[index % "ABCDEFGHIJKLMNOPQRSTUVWXYZ".Length];

        return ReturnLetter;

    }

    /// <summary>
    /// Destroys every built page and resets FilteredSource to an empty list, which lets a later
    /// CreateItems run instead of returning early.
    /// </summary>
    public void ClearItems()
    {
        for (int i = 0; i < items.Count; i++)
        {
            NGUITools.Destroy(items[i]);
        }

        items.Clear();
        items = new List<GameObject>();

        FilteredSource = new List<Item.UserItem>();
    }

    /// <summary>
    /// Updates every ingredient's availability display first, then has each tracked page re-check
    /// whether it can be crafted.
    /// </summary>
    public void AssessIngredentsOfRecipesForAvailability()
    {
        var craftingIngredent = GetComponentsInChildren<CraftingIngredentController>();

        for (int i = 0; i < craftingIngredent.Length; i++)
        {
            craftingIngredent[i].AssessAndShowAvailability();
        }

        for (int k = 0; k < items.Count; k++)
        {
            RecipePageController recipePageController = items[k].GetComponent<RecipePageController>();

            if (recipePageController != null)
            {
                recipePageController.CheckCraftableStatus();
            }
        }
    }

    /// <summary>
    /// Pages without a RecipePageController are skipped.
    /// </summary>
    public void AssessRecipesForAnyLevelUps()
    {
        for (int i = 0; i < items.Count; i++)
        {
            RecipePageController rpc = items[i].GetComponent<RecipePageController>();

            if (rpc)
            {
                rpc.CheckCraftingLevel();
            }
        }
    }

    /// <summary>
    /// Orders by category name, then subcategory, then orderValue, then name; e.g. two Hammer
    /// recipes with orderValue 1 and 3 put the 1 first whatever their names.
    /// </summary>
    class SortMethod : IComparer<Item.UserItem>
    {
        public int Compare(Item.UserItem a, Item.UserItem b)
        {
            int func = String.Compare(a.defn.category.ToString(), b.defn.category.ToString());

            if (func == 0)
            {
                int sub = 0;

                // When either subcategory is empty, sub stays 0, so the comparison falls through
                // to orderValue and name.
                if (!String.IsNullOrEmpty(a.defn.subCategory) && !String.IsNullOrEmpty(b.defn.subCategory))
                {
                    sub = String.Compare(a.defn.subCategory, b.defn.subCategory);
                }

                if (sub == 0)
                {
                    // Sort based on ordering value, then by name
                    if (a.defn.orderValue < b.defn.orderValue) return -1;
                    if (a.defn.orderValue > b.defn.orderValue) return 1;
                    return string.Compare(a.defn.name, b.defn.name);
                }
                else
                {
                    return sub;
                }
            }
            else
            {
                return func;
            }

        }
    }
}
