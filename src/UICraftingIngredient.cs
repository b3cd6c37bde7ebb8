/*
 * Displays one recipe ingredient through the UIUserItem on the same object and switches between
 * two frames depending on whether the player holds enough of it; SetItem and Start both refresh
 * the frame.
 */
using System;
using System.Linq;
using Item;
using UnityEngine;

public class UICraftingIngredient : MonoBehaviour
{
    public UITexture item;
    public UISprite frame;
    public UISprite frameHasEnough;
    public UILabel itemCount;
    public UISprite tick;
    public float SafeDrag = 2f;

    public bool Selected { get; set; }

    public UIUserItem UIUserItem
    {
        get { return this.GetComponent<UIUserItem>(); }
    }

    void Start()
    {
        SetFrame();
    }

    public void SetItem(UserItem item)
    {
        this.UIUserItem.SetItem(item, false, false, Requests.RequestType.UITextureBundleCritical);
        SetFrame();
    }

    void SetFrame()
    {
        var item = this.UIUserItem.UserItem;
        if (PlayerHas(item))
        {
            frameHasEnough.gameObject.SetActive(true);
            frame.gameObject.SetActive(false);
        }
        else
        {
            frameHasEnough.gameObject.SetActive(false);
            frame.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Finds the player's inventory entry with the same definition key and returns true when its
    /// Count is at least the required Count, e.g. holding 5 against a need of 3; with no matching
    /// entry the result is false.
    /// </summary>
    bool PlayerHas(UserItem item)
    {
        var yo = ItemManager.Instance.UserItemsToList().SingleOrDefault(x => x.defn != null && x.defn.key == item.defn.key);

        if (yo != null)
        {
            if (yo.Count >= item.Count)
            {
                return true;
            }
        }

        return false;
    }
}
