/*
 * Represents one equipable avatar slot by wrapping the UIUserItem on the same object. Its item and
 * definition are read through that component on each access. SetItem hands non-null items to it,
 * which loads their texture with the UITextureBundleCritical request type.
 */
using Item;
using Requests;
using UnityEngine;

public class EquipmentSlot : MonoBehaviour
{
    public AvatarConfig.EquipableSlots Slot;

    public UIUserItem Item
    {
        get { return GetComponent<UIUserItem>(); }
    }

    public UserItem UserItem
    {
        get { return Item.UserItem; }
    }

    public ItemDefn ItemDefn
    {
        get
        {
            if (UserItem != null)
                return UserItem.defn;
            return null;
        }
    }

    public void SetItem(UserItem item)
    {
        if (item == null)
            return;

        Item.SetItem(item, false, false, RequestType.UITextureBundleCritical);
    }

    UserItem AvatarEquippedItem
    {
        get
        {
            return null;
        }
    }

    void Start()
    {
        SetItem(AvatarEquippedItem);


    }



}
