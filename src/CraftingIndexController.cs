/*
 * Fills a recipe index page. For each recipe item it adds a copy of the well prefab under
 * wellCenterPoint and lets that well build itself from the item, passing this controller so the
 * well can reach the recipe page controller. The page heading text and icon sprite are chosen from
 * a category string. When the recipe page controller is not assigned, it is looked up among the
 * parents at Start.
 */
using UnityEngine;
using System.Collections.Generic;

public class CraftingIndexController : MonoBehaviour
{
    public RecipePageMasterController recipePageMasterController;
    public UISprite IndexIconSprite;
    public UILabel IndexTitleIcon;
    public GameObject well;
    public GameObject wellCenterPoint;
    public CraftingIngredentController ingredentController;

    private void Start()
    {
        // An inspector assignment wins; the parent lookup happens only when the field is empty.
        if (!recipePageMasterController)
        {
            recipePageMasterController = GetComponentInParent<RecipePageMasterController>();
        }
    }

    public void CreateIndexPage(List<Item.UserItem> list, string type)
    {
        // The heading is set even for an empty list, which gives a titled page with no wells.
        SetIconImage(type);

        foreach (Item.UserItem item in list)
        {
            // Adds a new copy of the well prefab as a child of wellCenterPoint; earlier wells are
            // not removed, so a second call adds another full set.
            GameObject gameObjectPanelPrefab = NGUITools.AddChild(wellCenterPoint, well);
            CraftingIndexWell craftIndexWellDisplay = gameObjectPanelPrefab.GetComponent<CraftingIndexWell>();

            // The well turns the item into a CraftingCard and shows that card's ingredients.
            craftIndexWellDisplay.CreateWell(item, this);

        }
    }

    private void SetIconImage(string type)
    {
        Debug.Log("switch type == " + type);
        // Matching is exact and case-sensitive; the keys include the book names and the weapon
        // item types such as "Hammer" and "Pistol".
        switch (type)
        {
            case "Clothes":
                IndexTitleIcon.text = "CLOTHING";
                IndexIconSprite.spriteName = "UI_CRF_Clothes";
                break;
            case "DyePack":
                IndexTitleIcon.text = "DYES";
                IndexIconSprite.spriteName = "UI_CRF_Dye";
                break;
            case "Items":
                IndexTitleIcon.text = "ITEMS";
                IndexIconSprite.spriteName = "UI_CRF_Items";
                break;
            case "Weapons":
                IndexTitleIcon.text = "WEAPONS";
                IndexIconSprite.spriteName = "UI_CRF_Weapons";
           
                break;
            // Recipes gets a title but no icon, because its sprite name is cleared.
            case "Recipes":
                IndexTitleIcon.text = "RECIPES";
                IndexIconSprite.spriteName = string.Empty;
                break;
            case "Mask":
                IndexTitleIcon.text = "MASKS";
                IndexIconSprite.spriteName = "UI_CRF_GogglesMask";
                break;
            case "Hat":
                IndexTitleIcon.text = "HATS";
                IndexIconSprite.spriteName = "UI_CRF_Hats";
                break;
            // Body shares the CLOTHING title with Clothes but uses a different sprite name.
            case "Body":
                IndexTitleIcon.text = "CLOTHING";
                IndexIconSprite.spriteName = "UI_CRF_Clothing";
                break;
            case "Functional":
                IndexTitleIcon.text = "FUNCTIONAL";
                IndexIconSprite.spriteName = "UI_CRF_Items";
                break;
            case "Useable":
                IndexTitleIcon.text = "USEABLE";
                IndexIconSprite.spriteName = "UI_CRF_Items";
                break;

            case "Hammer":
                IndexTitleIcon.text = "HAMMERS";
                IndexIconSprite.spriteName = "UI_CRF_Hammers";
                break;
            case "Dueling":
                IndexTitleIcon.text = "Duelling";
                IndexIconSprite.spriteName = "UI_CRF_Dueling";
                break;
            case "Pistol":
                IndexTitleIcon.text = "Pistols";
                IndexIconSprite.spriteName = "UI_CRF_Pistols";
                break;
            case "Rifle":
                IndexTitleIcon.text = "Rifles";
                IndexIconSprite.spriteName = "UI_CRF_Rifles";
                break;
            case "Gauntlet":
                IndexTitleIcon.text = "GAUNTLETS";
                IndexIconSprite.spriteName = "UI_CRF_Gauntlets";
                break;


            // Any other string, including a different casing of a listed one, shows "Unknown" with
            // no icon.
            default:
                Debug.Log("Unaccounted for" + type);
                IndexTitleIcon.text = "Unknown";
                IndexIconSprite.spriteName = string.Empty;
                break;
        }
    }
}
