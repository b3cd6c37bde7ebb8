/*
 * Shows the item of the CraftingCard passed to Select through a UIUserItem, and holds a list of
 * ingredient widgets that ClearIngredients destroys and replaces with an empty list.
 */
using UnityEngine;
using System.Collections.Generic;

public class UICraftingCard : MonoBehaviour
{
    public UIUserItem item;
    public UITable table;
    public CraftingCard SelectedItem { get; private set; }
    public List<UIUserItem> ingredients;

    public void Select(CraftingCard item) {
        this.SelectedItem = item;
        SetValues();
    }

    void SetValues() {
        this.item.SetItem(SelectedItem.item, false, false, Requests.RequestType.UITextureBundleCritical);
    }

    void CreateIngredients() {
	}

    void ClearIngredients() {
	    foreach (var i in this.ingredients) {
			Destroy(i.gameObject);
		}

		this.ingredients = new List<UIUserItem>();
	}
}
