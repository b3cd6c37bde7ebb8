/*
 * Turns pointer events on one avatar slot area into wardrobe actions on the assigned Manager.
 * Pressing or dropping while a clothing item is selected equips it unless dyeing is locked, while
 * hovering or dragging over with a dye pack selected starts spraying this slot with the pack's two
 * colors. Update repeats the spraying while a drag stays over the area, scales spray amount by
 * horizontal mouse speed, and turns dye mode off when the mouse button is released near the bottom
 * of the screen.
 */
using UnityEngine;

public class WardrobeInteractionReciever : MonoBehaviour
{

    public WardrobeManagerPanel Manager;

    private bool hover = false;
    private bool _isDraggingOver = false;
    private bool _mouseDown = false;
    public VisualAvatar.AttachmentSlot AttachmentSlot = VisualAvatar.AttachmentSlot.Hat;
    private float residualDrag = 0;
    /// <summary>
    /// Scales horizontal mouse speed into the spray multiplier in Update: an axis value of 0.5 over
    /// a 0.016 s frame gives 31.25 * 0.0001 = 0.003125.
    /// </summary>
    private float multipler = 0.0001f;
    private Vector3 lastPosition;

    private void Start()
    {
        // Only logs; every handler dereferences Manager, so a missing assignment throws on the
        // first event.
        if (Manager == null)
        {
            Debug.LogError("uicustomizerpanel not assigned, check inspector");
        }
    }

    //Called by the widget base that this widget interacts with.
    void OnPress(bool isPressed)
    {
        // Touch IDs -1 and 0 count as the mouse; _mouseDown is true only while such a pointer is
        // held, and Update acts on it only together with hover.
        bool isMouse = UICamera.currentTouchID == -1 || UICamera.currentTouchID == 0;
        _mouseDown = isPressed && isMouse;
        if (isMouse)
        {
            Manager.wardrobePointsManager.TryReestablishingLinkWithSprayCan(AttachmentSlot);
            if (InventoryPanelTouchManager.Instance.IsItemSelected)
            {
                Item.UserItem userItem = InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem;
                if (!Manager.wardrobePointsManager.lockDyeProcess && Manager.CheckIfItemCategoryIsType(userItem, Item.ItemCategory.Clothes))
                {
                    Manager.ChangeAvatar(userItem);
                    InventoryPanelTouchManager.Instance.Deselect();
                }

            }

        }
    }

    void OnDrop(GameObject go)
    {
        if (!InventoryPanelTouchManager.Instance.IsItemSelected) { return; }
        Item.UserItem userItem = InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem;
        if (!Manager.wardrobePointsManager.lockDyeProcess && Manager.CheckIfItemCategoryIsType(userItem, Item.ItemCategory.Clothes))
        {
            Manager.ChangeAvatar(userItem);
            InventoryPanelTouchManager.Instance.Deselect();
        }
    }

    void OnHover(bool isOver)
    {
        hover = isOver;
        if (hover)
        {
            CheckHeldItem();
            if (!InventoryPanelTouchManager.Instance.IsItemSelected) { return; }
            Item.UserItem userItem = InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem;
            if (Manager.CheckIfItemCategoryIsType(userItem, Item.ItemCategory.DyePack))
            {
                var listOfColors = Manager.DyeItemToColor(userItem);
                // Differs from the per-frame call in Update only by the trailing true argument.
                Manager.wardrobePointsManager.StartSpraying(AttachmentSlot, listOfColors[0], listOfColors[1], userItem, true);
                Manager.SprayCan.CurrentCloudColor = listOfColors[0];
            }
        }
    }

    void OnDragOver(GameObject d)
    {
        CheckHeldItem();
        _isDraggingOver = true;
    }

    void OnDragOut()
    {
        CheckHeldItem();
        _isDraggingOver = false;
    }

    private void CheckHeldItem()
    {
        if (InventoryPanelTouchManager.Instance.IsItemSelected)
        {
            Item.UserItem item = InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem;
            if (Manager.CheckIfItemCategoryIsType(item, Item.ItemCategory.DyePack))
            {
                // Hides the dragged item's icon and puts the texture it returns on the spray can
                // instead.
                var text = InventoryPanelTouchManager.Instance.HideIcon();
                Manager.SprayCan.SprayCanTexture.mainTexture = text;
            }
        }
    }

    void Update()
	{
        if (_isDraggingOver)
        {
            Manager.wardrobePointsManager.TryReestablishingLinkWithSprayCan(AttachmentSlot);
            if (!InventoryPanelTouchManager.Instance.IsItemSelected) { return; }
            Item.UserItem item = InventoryPanelTouchManager.Instance.SelectedItem.UIUserItem.UserItem;
            if (Manager.CheckIfItemCategoryIsType(item, Item.ItemCategory.DyePack))
            {
                var listOfColors = Manager.DyeItemToColor(item);
                Manager.SprayCan.CurrentCloudColor = listOfColors[0];
                Manager.wardrobePointsManager.StartSpraying(AttachmentSlot, listOfColors[0], listOfColors[1], item);
                // Returning here skips the spray-speed, description-panel and mouse-up checks for
                // this frame.
                return;
            }
        }
        if (_mouseDown && hover)
        {
            Manager.wardrobePointsManager.TryReestablishingLinkWithSprayCan(AttachmentSlot);
            CheckHeldItem();
        }

        if (Manager.SprayCan.spraying)
        {
            float amt = Mathf.Abs(Input.GetAxis("Mouse X") / Time.deltaTime * multipler);
            // The cap of 0.01 is reached once the axis change per second exceeds 100.
            if (amt >= 0.01f)
            {
                amt = 0.01f;
            }
            Manager.wardrobePointsManager.SetMultipler(amt);
        }
        if (InventoryPanelTouchManager.Instance.showingUIDescriptionPanel)
        {
            Manager.SprayCan.SetState(false, false);
        }
        if (Input.GetMouseButtonUp(0))
        {
            OnMouseUp();
        }
    }

    private void OnMouseUp()
    {
        var percentY = Input.mousePosition.y / Screen.height;
        // Unity measures mousePosition.y from the bottom, so on a 1080-pixel screen a release at
        // or below about 214 pixels switches dye mode off.
        if (percentY <= 0.1985f)
        {
            Manager.wardrobePointsManager.SwitchOffDyeTime();
        }
    }

	void OnDrag(Vector2 dragAmount)
    {
        // Rightward drags are halved before clamping to ±10, so +30 becomes 10 and -30 stays -10;
        // the avatar turns by the negated amount only while the spray can object is inactive.
        if (dragAmount.x > 0)
            dragAmount *= 0.5f;
        dragAmount.x = Mathf.Clamp(dragAmount.x, -10f, 10f);
        if (!Manager.SprayCan.SprayCan.activeSelf)
        {
            Manager.AvatarRotation.RotateByAmount(-dragAmount.x, true);
        }
        
    }
}
