/*
 * Represents one recipe in a centered crafting list. Setup stores the recipe, its level and
 * whether it can be crafted, and releasing a press selects it on the crafting panel and centers
 * the list on it.
 */
using UnityEngine;

public class CraftSelectedButton : MonoBehaviour 
{
	public CraftingCard recipe;

	public UICraftingPanel uiCPanel;

	public UILabel craftButtonText;

	public int craftLevel;

	public BoxCollider boxCollider;

	private bool isCraftable;

	private UICenterOnChild center;

	void Awake()
	{
		boxCollider = GetComponent<BoxCollider>();
	}

    public void Setup(CraftingCard c, UICraftingPanel uiCraftingPanel, bool craftable) 
	{
		XMLNode node = c.recipeItem.Details;
		
		// If the actualLevel attribute is not an integer, TryParse leaves craftLevel at 0.
		bool success = int.TryParse(node.GetAttribute("actualLevel"),out craftLevel);

        recipe = c;
        uiCPanel = uiCraftingPanel;
		isCraftable = craftable;

		if (boxCollider != null)
		{
			if (craftable)
			{
				boxCollider.enabled = true;
			}
			else
			{
				// Without an enabled collider the button gets no press events, so uncraftable
				// recipes cannot be selected.
				boxCollider.enabled = false;
				craftButtonText.color = new Color(0.6823f,0.6823f,0.6823f);
			}
		}
    }

	public void SetCraftable(bool craftable)
	{
		if (boxCollider != null)
		{
			if (craftable)
			{
				boxCollider.enabled = true;
			}
			else
			{
				boxCollider.enabled = false;
			}
		}
	}

	private void OnPress(bool isPressed)
	{
		if (center == null)
			center = GetComponentInParent<UICenterOnChild>();
		
		// Regular button click.
		if (!isPressed)
		{
			// Select this recipe and center on it
			uiCPanel.SelectRecipe(recipe, craftLevel);
			center.CenterOn(transform);
		}
	}
}
