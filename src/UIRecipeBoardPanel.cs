/*
 * Builds a recipe board. Starting at the player's current level, it collects recipes of the
 * board's category from each level's reward package, titles the board after the category, and adds
 * one widget per recipe, tagged with the level it came from. A widget can then ask the panel to
 * open a detail popup under the same grid. Nothing runs on Start; RemoteStart triggers the build.
 */
using System;
using System.Collections.Generic;
using Bundles;
using Item;
using UnityEngine;
using System.Linq;

[Serializable]
public class RecipeList
{
	public List<string> itemKeys;
}

public class UIRecipeBoardPanel : UIGamePanel
{
	public UIWidget widgetPrefab;
	public UIGrid widgetHolder;
	public UIRecipeBoardDetail detailPanelPrefab;
	public UIButton leftButton;
	public UIButton rightButton;
	public List<RecipeList> recipesOnBoard;
	public UILabel boardTitle;
	public int maxRecipesOnBoard;
	public int maxRecipesOnPage;
	public TextAsset CharLevels;
	int currentPageIndex = 0;
	public int maxDistanceFromLevel = 1;


	public ItemCategory BoardCategory = ItemCategory.DyePack;
	

	void Start()
	{
	}

	void Initalize()
	{
		if (widgetHolder == null || widgetPrefab == null)
		{
			Debug.LogError("WidgetHolder or WidgetPrefab is null");
			return;
		}

		var fetchedItemsList = FetchBoardList(StatsManager.Instance.CurrentLevel, 6);
		SetBoardTitle();
		PopulatePage(fetchedItemsList);
	}

	public void RemoteStart(){
		
		Initalize();
	}
	public void PopulatePage(Dictionary<ItemDefn, int> pages)
	{
		foreach (var kv in pages)
		{

			var widget = NGUITools.AddChild(widgetHolder.gameObject, widgetPrefab.gameObject).GetComponent<UIRecipeBoardWidget>();
			widget.PopulateWithRecipeData(kv.Key, kv.Value);
		}
	}

	public void DisplayRecipeData(ItemDefn itemDefn, UIRecipeBoardWidget widget)
	{
		var detailsPanel = NGUITools.AddChild(widgetHolder.gameObject, detailPanelPrefab.gameObject).GetComponent<UIRecipeBoardDetail>();

		detailsPanel.PopulateWithRecipeData(itemDefn, widget);
	}

	void SetBoardTitle()
	{
		boardTitle.text = BoardCategory.ToString() + " BOARD";
	}

	Dictionary<ItemDefn, int> FetchBoardList(int currentLevel, int i)
	{
		Dictionary<ItemDefn, int> foundRecipes = new Dictionary<ItemDefn, int>();

		// The loop stops once more than i recipes are found, but only checks between levels, so a
		// level's whole batch is kept: with i = 6 and 4 recipes on each of two levels, 8 are
		// returned. Levels with no cached data are skipped, and level 50 and above are never read.
		while (foundRecipes.Count <= i)
		{
			if (currentLevel >= 50) //Level cannot be more than 50
			{
				break;
			}

			var currentLevelData = StatsManager.Instance.GetCachedLevelData(currentLevel);

			if (currentLevelData == null)
			{
				Debug.LogError("skipping " + currentLevel);
				currentLevel++;
				continue;

			}
			Debug.LogError("Checking level    " + currentLevel);
			Debug.LogError("Checking contents    " + currentLevelData.Rewards);
			var package = currentLevelData.ReturnRewardsAsPackage();
			var pageRecipes = FilterRecipesByType(package.CopyToUserItemList(), this.BoardCategory);

			for (int q = 0; q < pageRecipes.Count; q++)
			{
				// Dictionary.Add throws if the same definition turns up at a second level.
				foundRecipes.Add(pageRecipes[q], currentLevel);
			}

			currentLevel++;
			pageRecipes.Clear();
		}

		return foundRecipes;
	}
	
	
	/// <summary>
	/// Keeps only the definitions the player has no user item for.
	/// </summary>
	List<ItemDefn> RemoveAllOwnedRecipes(List<ItemDefn> itemList)
	{
		List<ItemDefn> newItemList = new List<ItemDefn>();
		
		foreach (var i in itemList)
		{
			if (ItemManager.Instance.GetUserItem(i.key) != null)
			{
				continue;
			}

			newItemList.Add(i);
		}

		return newItemList;
	}

	List<ItemDefn> GetOnlyRecipes(List<ItemDefn> itemList)
	{
		List<ItemDefn> newItemList = new List<ItemDefn>();
		
		foreach (var i in itemList)
		{
			if (i.category != Item.ItemCategory.Recipe)
			{
				continue;
			}

			newItemList.Add(i);
		}

		return newItemList;
	}
	
	/// <summary>
	/// Turns the user items into their definitions and applies the definition filter below.
	/// </summary>
	List<ItemDefn> FilterRecipesByType(List<UserItem> recipes, ItemCategory boardCategory)
	{
		
		var newItemList = new List<ItemDefn>();
		
		foreach (var i in recipes)
		{
			newItemList.Add(i.defn);
		}

		return FilterRecipesByType(newItemList, boardCategory);
	}
	
	List<ItemDefn> FilterRecipesByType(List<ItemDefn> recipes, ItemCategory boardCategory)
	{
		
		var newItemList = new List<ItemDefn>();
		
		foreach (var i in recipes)
		{
			// Compares subCategory text with the enum name, so a DyePack board keeps only items
			// whose subCategory is exactly "DyePack".
			if (i.subCategory != boardCategory.ToString()) 
			{
				continue;
			}

			newItemList.Add(i);
		}

		return newItemList;
	}
}
