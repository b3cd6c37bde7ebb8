/*
 * Lays out and tints the ingredient slots of a recipe card. PositionAndColorIngredents places the
 * first count slots across the width of this object's UIWidget, staggers them up and down, and
 * gives each slot the background color for the recipe's page type. AssessAvailabiltyOfIngredents
 * then asks every slot whether the player holds its ingredient. Colors are built by SetUpColors on
 * first need, so every entry point works even before Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public class CraftingIngredentMasterController : MonoBehaviour
{
    public UIWidget ingredentsArea;
    public List<CraftingIngredentController> craftingIngredentControllers =  new List<CraftingIngredentController>();
    /// <summary>
    /// Starts true and is only ever ANDed, so once it turns false it stays false for the life of
    /// this component.
    /// </summary>
    public bool hasAllIngredents = true;
    private int numberOfIngredents = 0;     //  Intitally there are no ingredents set up
    private Color ColorStandard;
    private Color ColorGreatEngineer;
    private Color ColorWeapons;
    private Color ColorClothes;
    private Color ColorSpecialClothes;
    private bool colorsSetup = false;
    
    
    void Awake()
    {
        // The layout width and height come from a UIWidget on this same object.
        ingredentsArea = GetComponent<UIWidget>();
        SetUpColors();
        
    }

    private void SetUpColors()
    {
        ColorStandard = WardrobeColorHelper.createColorFromRGBA(228, 206, 163, 255);
        ColorGreatEngineer = WardrobeColorHelper.createColorFromRGBA(249, 211, 148, 255);
        ColorWeapons = WardrobeColorHelper.createColorFromRGBA(159, 181, 212, 255);
        ColorClothes = WardrobeColorHelper.createColorFromRGBA(242, 193, 191, 255);
        ColorSpecialClothes = WardrobeColorHelper.createColorFromRGBA(251, 186, 183, 255);
        colorsSetup = true;
    }

    //  POSITIONING!
    //  Controls the positioning of the ingredents based on count of ingredient
    public void PositionAndColorIngredents(int count, UICraftingPanel.CraftingPageType pageType)
    {
        if (!colorsSetup)
        {
            SetUpColors();
        }
        numberOfIngredents = count;

        int width = ingredentsArea.width;
        int height = ingredentsArea.height;

        int xInc = width / (count + 1);

        // count must not exceed the number of slots in the list; slots beyond count keep their
        // position and color.
        for (int i = 0; i < count; i++)
        {
            Vector3 position = craftingIngredentControllers[i].gameObject.transform.localPosition;

            // Even indices drop 15 and odd ones rise 15. The offset is added to the slot's current
            // y, so a repeated call adds it again.
            if (i % 2 == 0)
            {
                position.y -= 15f;
            }
            else
            {
                position.y += 15f;

            }

            // A single ingredient is centred, with y forced back to 0.
            if (count == 1)
            {
                position.y = 0;
                position.x = width / 2;

            }
            else if (count <= 2)
            {
                // Two ingredients sit 100 units either side of the centre.
                if (i == 0)
                {
                    position.x = (width / 2) - 100;
                }
                else
                {
                    position.x = (width / 2) + 100;
                }
            }
            else if (count == 3)
            {
                // Three ingredients use fixed offsets of 190 around the centre.
                if (i == 0)
                {
                    position.x = (width / 2) - 190;
                }
                if (i == 1)
                {
                    position.x = (width / 2);
                }
                if (i == 2)
                {
                    position.x = (width / 2) + 190;
                }

            }
            else
            {
                // Even spacing for four or more. For example, width 800 with count 4 gives xInc
                // 160 (integer division), so slots land at 160, 320, 480 and 640.
                position.x = (i + 1) * (xInc);
            }
            craftingIngredentControllers[i].gameObject.transform.localPosition = position;

            AssignColor(craftingIngredentControllers[i], pageType);
        }
    }


    //  tag IconColor
    //  This sets the background color for the countainer that holds the icon for the ingredent.
    //  This is also the background color for the number of how many of the icon that are required.
    public void AssignColor(CraftingIngredentController CraftingIngredent, UICraftingPanel.CraftingPageType T)
    {
        //  In case this is called before awake
        if (!colorsSetup)
        {
            SetUpColors();
        }

        //  Set color by recipe type
        if (T == UICraftingPanel.CraftingPageType.Clothes)
        {
            // A page type outside these five leaves the slot's existing prescribedColor unchanged.
            SetColor(CraftingIngredent, ColorClothes);
        }
        if (T == UICraftingPanel.CraftingPageType.GreatEngineer)
        {
            SetColor(CraftingIngredent, ColorGreatEngineer);
        }
        if (T == UICraftingPanel.CraftingPageType.SpecialClothes)
        {
            SetColor(CraftingIngredent, ColorSpecialClothes);
        }
        if (T == UICraftingPanel.CraftingPageType.Standard)
        {
            SetColor(CraftingIngredent, ColorStandard);
        }
        if (T == UICraftingPanel.CraftingPageType.Weapons)
        {
            SetColor(CraftingIngredent, ColorWeapons);
        }

    }


    private void SetColor(CraftingIngredentController c, Color color)
    {
        if (!colorsSetup)
        {
            SetUpColors();
        }
        // Only stores the color; the slot applies it when its availability is set, so this must
        // run before the availability check.
        c.prescribedColor = color;
    }



    public void AssessAvailabiltyOfIngredents()
    {
        //  In case this is called before awake
        if (!colorsSetup)
        {
            SetUpColors();
        }

        foreach (CraftingIngredentController ingredent in craftingIngredentControllers)
        {

            // Walks every slot in the list, not only the count that were positioned.
            hasAllIngredents &= ingredent.AssessAndShowAvailability();
        }
    }
}
