using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One ingredient slot: icon, count, spinning teeth and backgrounds, tinted by whether the player
/// has the ingredient. A secondary action while pressing opens the item's description panel.
/// </summary>
public class CraftingIngredentController : MonoBehaviour
{
    public GameObject titleGameObject;
    public UISprite ingredentIcon;
    public UISprite ingredentIconBackground;
    public UISprite ingredentCountBackground;
    public Spin itemSpin;
    public bool itemAvailable = false;
    public UILabel itemTitle;
    public UILabel itemCount;
    private bool requestingAether = false;

    private bool isDown = false;

    private Ingredient CraftingIngredent;
    private UIUserItem _item;
    private UIItemDescriptionPanel panel = null;
    public Color prescribedColor;
    /// <summary>
    /// A light grey of about 174/255 in each channel, used for unavailable backgrounds and teeth.
    /// </summary>
    private Color unavailableColor = new Color(0.6823f, 0.6823f, 0.6823f);   
	/// <summary>
	/// Pure red at 178/255, used for the count of a missing ingredient.
	/// </summary>
	private Color redUnavailableColor = new Color(178f/255f, 0, 0);
    public UIDragScrollView dragScrollview;

    /// <summary>
    /// Finds the first UIUserItem among the children once and caches it. The result is null when
    /// the slot has none.
    /// </summary>
    public UIUserItem Item
    {
        get
        {
            if (this._item == null)
                this._item = this.GetComponentInChildren<UIUserItem>();
            return this._item;
        }
    }

    /// <summary>
    /// Available means the teeth spin at -0.2 turns per second about z (one turn every 5 s) and the
    /// backgrounds take prescribedColor. Set prescribedColor through AssignColor before calling
    /// this.
    /// </summary>
    public void SetItemAvailability(bool state)
    {

        itemAvailable = state;
        if (itemAvailable)
        {
            if (itemSpin != null)       //  null should be impossible
            {
                itemSpin.rotationsPerSecond = new Vector3(0, 0, -0.2f);
                itemSpin.enabled = true;
            }

            if (itemCount != null)
            {
                itemCount.color = Color.black;      //  Changes text color to black based on availabilty
                // Assumes ingredentCountBackground exists whenever itemCount does.
                ingredentCountBackground.color = prescribedColor;
            }
            if (ingredentIconBackground != null)
            {
                ingredentIconBackground.color = prescribedColor;
                SetTeethColorAvailable(true);
            }

            if (Item != null)
            {
                Item.ShowIcon();
            }

        }
        else
        {
            if (itemSpin != null)
            {
                itemSpin.enabled = false;
            }

            if (itemCount != null)
            {
                itemCount.color = unavailableColor;
            }

            //  This is usually the color underneath the ingredients icons
            if (ingredentIconBackground != null)
            {
                ingredentCountBackground.color = unavailableColor;
                ingredentIconBackground.color = unavailableColor;
                // This red overrides the grey set above, so the count text always ends up red when
                // unavailable.
                itemCount.color = (redUnavailableColor);
                SetTeethColorAvailable(false);
            }
        }
    }

    /// <summary>
    /// Tints every sprite under the spin object, the spin object itself included.
    /// </summary>
    private void SetTeethColorAvailable(bool b)
    {
        Color c = b ? prescribedColor : unavailableColor;
        if( itemSpin != null && itemSpin.gameObject != null ) {
            UISprite[] g = itemSpin.gameObject.GetComponentsInChildren<UISprite>();
            for (int i = 0; i < g.Length; i++) {
                g[i].color = c;
            }
        }
    }

    //  If somehow the recipe is not set OR error with the item,.returns false
    public bool AssessAndShowAvailability()
    {
        // Returns false when no ingredient has been set. Otherwise it refreshes the display and
        // returns whether the player has the ingredient.
        if (CraftingIngredent != null)
        {
            SetItemAvailability(CraftingIngredent.PlayerHas());

            return CraftingIngredent.PlayerHas();
        }
        return false;
    }

    public void UnsetWeaponIcon()
    {
        ingredentIcon.spriteName = string.Empty;
    }

    //  Sets the icon that shows in the start of the recipe panel
    public void SetIngredient(Ingredient ingredient, bool hide = false)
    {
        //  Reset on every IngredentCard
        if (ingredentIconBackground)
            ingredentCountBackground.enabled = true;
        if (itemCount)
            itemCount.enabled = true;

        // Cleared on every call, so a reused slot never keeps an old weapon or aether icon.
        ingredentIcon.spriteName = string.Empty;
        CraftingIngredent = ingredient;
        // Without a UIUserItem child, only the ingredient is stored and availability is not shown.
        if (!Item)
            return;

        //   Before messing with the action of the item, ensure it is showing on the panel
        Item.ShowIcon();

        // Expects a UITexture child. Setting alpha back to 1 undoes any earlier fade on a reused
        // slot.
        UITexture uiText = GetComponentInChildren<UITexture>();
        uiText.SetDirty();
        uiText.alpha = 1;

        // Reset so a reused slot stops reporting aether unless the new ingredient is aether.
        requestingAether = false;

        if (ingredient is IngredientItem)        //  Determines if it is an item (cog for example)
        {
            Item.SetItem((ingredient as IngredientItem).item, false, false, Requests.RequestType.UITextureBundleCritical);
            if (itemTitle != null)
            {
                itemTitle.text = (ingredient as IngredientItem).item.defn.name; //  This is the title of the item
            }

            // Is the player allowed to manage this product/item?
            SetItemAvailability(ingredient.PlayerHas());
        }

        else if (ingredient is IngredientItemType)       //  Determines if it is just a weapon type (hammer) or a specific weapon type
        {
            string weaponType = (ingredient as IngredientItemType).itemType;

            // Uses the first owned weapon of that subcategory, so the description panel can show a
            // real weapon. The key is only replaced when the slot already holds an item with a
            // key.
            List<global::Item.UserItem> weapons = global::Item.ItemManager.FilterUserItemsByCategory(global::Item.ItemManager.Instance.UserItemsToList(), global::Item.ItemCategory.Weapon);
            List<global::Item.UserItem> cat = global::Item.ItemManager.FilterUserItemsBySubcategory(weapons, new List<string>() { weaponType });
            if (cat.Count > 0 && this.Item != null && this.Item.UserItem != null && this.Item.UserItem.ItemKey != null)
            {
                this.Item.UserItem.ItemKey = cat[0].ItemKey;
            }
            
            // Is the player allowed to manage this product/item?
            SetItemAvailability(ingredient.PlayerHas());
            
            // Type ingredients show the weapon type icon with no count.
            ingredentIcon.spriteName = ItemTypeToSpriteName(weaponType);

            if (ingredentCountBackground)
                ingredentCountBackground.enabled = false;
            if (itemCount)
                itemCount.enabled = false;
        }

            

        else if (ingredient is IngredientAether)
        {
            // Hack since we dont have an item for aether we just show no item for this
            Item.HideIcon();
            ingredentIcon.spriteName = "UI_HUD_AetherIcon";
            // RequestingAether reports true until the next SetIngredient call.
            requestingAether = true;
        }

        //  If item is hidden
        if (hide)
        {
            // Hiding applies after whichever branch ran above.
            Item.HideIcon();
        }
    }


    //  Returns the image that goes with the item type EG. "hammer" for weapons
    private string ItemTypeToSpriteName(string type)
    {
       // Unknown types return null and leave the icon blank. Keep this in step with the copy in
       // CraftingIndexWell.
       switch(type) {
			case "Hammer": 		return "UI_CRF_WPN_Hammer";
			case "Dueling" :	return "UI_CRF_WPN_Dueling";
			case "Pistol"  : 	return "UI_CRF_WPN_Pistol";
			case "Rifle"   :    return "UI_CRF_WPN_Rifle";
			case "Gauntlet":    return "UI_CRF_WPN_Gauntlet";
			default:  
            Debug.LogError("ItemType not accounted for - no image will show for item weapon");
            return null;
		}
    }

    public bool RequestingAether()
    {
        return requestingAether;
    }

    void Update()
    {
        // Catches a secondary action made while the slot is still held down. Checking panel ==
        // null stops a second panel from opening.
        if (panel == null && isDown && InputManager.Instance.HasSecondaryActionOccurred()) {
            // Exactly zero momentum means the scroll view has stopped, so presses made during a
            // drag or fling are ignored.
            if ( dragScrollview.scrollView.currentMomentum.x == 0 )
                Show();
        }
    }

    void Start()
    {
        dragScrollview = GetComponent<UIDragScrollView>();
    }

    private void OnPress(bool down)
    {
        isDown = down;
        // OnPress can arrive before Start, so the lookup is repeated here.
        if( dragScrollview == null )
            dragScrollview = GetComponent<UIDragScrollView>();
        if (InputManager.Instance.HasSecondaryActionOccurred())
        {
			//check to see if scroll view is still do it's thing, if so ignore clicks
            if( dragScrollview.scrollView.currentMomentum.x == 0 && panel == null && down)
                Show();
        }
    }

    /// <summary>
    /// Opens only for an item with a definition. Dragging from this slot stays off until OnHide
    /// runs.
    /// </summary>
    private void Show()
    {
        if (Item.UserItem != null && Item.UserItem.defn != null)
        {
            panel = UIGamePanelManager.Instance.Show<UIItemDescriptionPanel>(false);
            panel.Populate(Item.UserItem.defn);
            panel.OnHide = new Callback(OnHide);
            dragScrollview.enabled = false;
        }
    }

    private void OnHide()
    {
        panel = null;
        dragScrollview.enabled = true;
    }
}
