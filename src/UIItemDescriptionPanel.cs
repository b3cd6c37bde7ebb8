/*
 * Fills an item description popup from an item definition. Populate picks one of two layouts. The
 * compact one shows weapon stats for weapons, or name and description otherwise, plus the use
 * button and metadata. For definitions with HasPopup, it shows a full item view with the compact
 * container hidden. UseItem acts on the item built by Populate, so Populate must run first.
 */
using UnityEngine;

public class UIItemDescriptionPanel :  UIGamePanel{

    public UIUserItem UserItem;
    public UILabel ItemName;
    public UILabel ItemWeaponDescription;
    public UILabel ItemStandardDescription;
    public UILabel ItemMetaData;
    public UIUserItem UserItemFull;
    public GameObject ItemDescriptor;
    public GameObject UseButton;
    public GameObject Container;
    public GameObject BattleSubset;
    public BattleUIWeaponInfo battleUIWeaponInfo;
    public GameObject StandardSubset;
    Item.ItemDefn defn;

    /// <summary>
    /// Two newline-ended lines, for example Type: Weapon followed by Subtype: and the subcategory.
    /// It reads defn, so Populate must have run.
    /// </summary>
    string metaString{
        get{
            string temp = string.Empty;
            temp += "Type: " + defn.category.ToString()  + "\n";
            temp += "Subtype: " + defn.subCategory + "\n";
            return temp;
        }
    }

    public override void Show() {
        base.Show();
        // Plays the legacy Animation component only when the object has one.
        if(animation){
            animation.Play();
        }     
    }

    public void Populate(Item.ItemDefn defn){
        this.defn = defn;
        
        if(this.defn.HasPopup == false){
            UserItem.SetItem( new Item.UserItem(defn), false, false, Requests.RequestType.UITextureBundleCritical);
            UserItemFull.gameObject.SetActive(false);
                
            if(UserItem.UserItem.defn.category == Item.ItemCategory.Weapon)
            {
                BattleSubset.SetActive(true);
                battleUIWeaponInfo.Create(UserItem.UserItem);      
            }
            else
            {
                StandardSubset.SetActive(true);
                ItemName.text = defn.name;
                ItemStandardDescription.text = defn.description;              
            }
            
            // In crafting mode the use button is always hidden; otherwise it shows only for items
            // with a functional use.
            if(UIGamePanelManager.Instance.TheHUD.Mode == HUDMode.Crafting) {
                UseButton.SetActive(false);
            }else {
                UseButton.SetActive(Item.ItemManager.Instance.HasFunctionalUse(UserItem.UserItem.ItemKey));
            }
            
            if(ItemMetaData){
                ItemMetaData.text = metaString;
            }
            
            
        }else{
            UserItemFull.gameObject.SetActive(true);
            Container.SetActive(false);
            UserItemFull.SetItem( new Item.UserItem(this.defn),true, false, Requests.RequestType.UITextureBundleCritical);
        }
        
        // The sound plays in both layouts, falling back to the audio manager's default for the
        // definition when it has no soundKey.
        string itemSound = string.IsNullOrEmpty(defn.soundKey) ? AR_AudioManager.Instance.GetDefaultItemSound(defn) : defn.soundKey;
        AR_AudioManager.Instance.PlayItemSound(itemSound, 0);
    }

    /// <summary>
    /// Does nothing until Populate has set UserItem's item. After a use attempt the panel hides
    /// whatever TryUseFunctionalItem did.
    /// </summary>
    public void UseItem(){
        if( UserItem != null && UserItem.UserItem != null){
            Item.ItemManager.Instance.TryUseFunctionalItem(UserItem.UserItem.ItemKey);
            Hide();
        }
    }

}
