/*
 * One recipe tile: it shows the unlock level, downloads the crafted item's icon into its own copy
 * of the material, and asks the parent board panel to open the detail popup. ClaimRecipe grants
 * the recipe item and removes the tile.
 */
using Bundles;
using Item;
using Requests;
using UnityEngine;




public class UIRecipeBoardWidget : MonoBehaviour
{
	public UITexture recipeImageTexture;
	public GameObject claimButton;
	public GameObject levelTooLow;
	public UILabel levelLabel;
	ItemDefn itemDefn;
	public bool claimable;

	

	public void PopulateWithRecipeData(ItemDefn itemDefn, int level, bool claimable = false)
	{
		SetUnlockLevel(level);
		this.itemDefn = itemDefn;
		this.claimable = claimable;
		var key = new BundleKey(BundleType.Item, itemDefn.key, "ICN");
		// Rebuilds the key from the inner key without the recipe suffix, so the icon shown is the
		// crafted item's.
		key = new BundleKey(BundleType.Item, ItemDefn.RemoveRecipeSuffix(key.InnerKey), "ICN");
		StartCoroutine(BundleManager.Instance.DownloadAndDo<Texture2D>(key, y =>
		{
			// Copying the material stops the new texture from changing other widgets that share
			// it.
			var material = new Material(recipeImageTexture.material);
			material.SetTexture("_ItemTexture", y);
			recipeImageTexture.material = material;
		}, RequestType.UITextureBundleDefault, false));
	}


	void SetUpClaimableWidget()
	{
		claimButton.SetActive(true);
	}

	void SetUnlockLevel(int level)
	{
		// The level shown is one more than the stored value: 3 displays "LEVEL 4".
		levelLabel.text = "LEVEL " + (level+1);
	}

	void SetUpUnclaimableWidget()
	{
		levelTooLow.SetActive(true);
	}
	
	public void DisplayRecipePage()
	{
		var panel = NGUITools.FindInParents<UIRecipeBoardPanel>(transform);

		if (panel == null)
		{
			return;
		}
		panel.DisplayRecipeData(itemDefn, this);

	}

	public void ClaimRecipe()
	{	
		if(itemDefn == null){
			return;
		}
		ItemManager.Instance.AddItem(itemDefn.key, 1);
		GameObject.Destroy(this.gameObject);
	}

}
