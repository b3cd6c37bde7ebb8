/*
 * A recipe slot. On Start it wraps the attached UIUserItem's item in a CraftingCard and shows the
 * card's item; a click turns on its highlight and Deselect turns it off.
 */
using UnityEngine;
using Item;

public class UICraftingRecipe : MonoBehaviour
{
    public bool Selected { get; set; }
    /// <summary>
    /// Looks the component up on every access instead of caching it.
    /// </summary>
    public UIUserItem UIUserItem
    {
        get { return GetComponent<UIUserItem>(); }
    }
    public CraftingCard recipe;

    public UITexture item;
    public UISprite frame;
    public UISprite highlight;
    public UILabel itemCount;
    public float SafeDrag = 2f;

    private void Start()
    {
        recipe = new CraftingCard(this.UIUserItem.UserItem);
        this.UIUserItem.SetItem(recipe.item);
    }
    private void OnClick()
    {
        Select();
    }
    private void Select()
    {
        this.highlight.gameObject.SetActive(true);
    }
    public void Deselect()
    {
        this.highlight.gameObject.SetActive(false);
    }
}
