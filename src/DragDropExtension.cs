/*
 * DragDropItem subclass that keeps a dragged item under the mouse by turning the mouse's screen
 * position into a viewport point and placing the item through uiCamera. On drag start it moves the
 * item under DragDropRoot.root and turns off its collider and scroll-view dragging. On release it
 * reparents the item into the DragDropContainer above the drop surface, changing its restriction
 * and UIDragScrollView for containers named "Picket" or "WindowPanel". With no container it
 * returns the item to its previous parent. The public accessor methods let other code drive the
 * move and release steps.
 */
using System;
using UnityEngine;
using EvleNex;

public class DragDropExtension : DragDropItem
{
    public Camera uiCamera;
    public UICamera actualUICamera;
    public GameObject touchingSurface;

    private PicketHandler currentPicketHandler;

    public override bool Equals(object obj)
    {
        return base.Equals(obj);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public override string ToString()
    {
        return string.Format("[DragDropExtension]");
    }

    protected override void Start()
    {
        // Falls back to the camera that renders this object's layer, before the base Start runs.
        if (uiCamera == null)
        {
            uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
        }
        
        base.Start();
    }
    
    protected override void OnDragDropStart()
    {   
        // Only logs. The drag proceeds the same either way.
        if (Overwatch.instance.activeNode == null)
        {
            Debug.Log("Drag drop start occurs, overwatch state is null");
        }
        else
        {
            Debug.Log("Drag drop start occurs, overwatch state is not equal to null");
        }
        
        if (mDragScrollView != null)
        {
            mDragScrollView.enabled = false;
        }

        if (mCollider != null)
        {
            mCollider.enabled = false;
        }

        // Records the touch and the original parent, grid and table so that release can return the
        // item and re-lay-out the old container.
        mTouchID = UICamera.currentTouchID;
        mParent = mTrans.parent;
        mRoot = NGUITools.FindInParents<UIRoot>(mParent);
        mGrid = NGUITools.FindInParents<UIGrid>(mParent);
        mTable = NGUITools.FindInParents<UITable>(mParent);
        if (DragDropRoot.root != null)
        {
            mTrans.parent = DragDropRoot.root;
        }

        Vector3 pos = UnityEngine.Input.mousePosition;
        // Viewport coordinates run from 0 to 1. For example, mouse x 960 on a 1920-wide screen
        // gives 0.5. Clamping keeps the item on screen edges when the cursor leaves the window.
        pos.x = Mathf.Clamp01(pos.x / Screen.width);
        pos.y = Mathf.Clamp01(pos.y / Screen.height);

        mTrans.position = uiCamera.ViewportToWorldPoint(pos);
        // Zeroes the local z so the item stays in the UI plane of its new parent.
        pos = mTrans.localPosition;
        pos.z = 0f;
        mTrans.localPosition = pos;

        NGUITools.MarkParentAsChanged(gameObject);

        // The former table or grid re-lays out its remaining children.
        if (mTable != null)
        {
            mTable.repositionNow = true;
        }

        if (mGrid != null)
        {
            mGrid.repositionNow = true;
        }
    }

    /// <summary>
    /// The handler is stored after the move. It only decides whether the next release records its
    /// surface into touchingSurface.
    /// </summary>
    public void OnDragDropMoveAccessor(Vector3 d, PicketHandler p)
    {
        OnDragDropMove(d);
        currentPicketHandler = p;
    }
    
    protected override void OnDragDropMove(Vector3 delta)
    {
        if (mCollider != null)
        {
            mCollider.enabled = false;
        }

        Vector3 pos = UnityEngine.Input.mousePosition;
        pos.x = Mathf.Clamp01(pos.x / Screen.width);
        pos.y = Mathf.Clamp01(pos.y / Screen.height);

        mTrans.position = uiCamera.ViewportToWorldPoint(pos);
    }

    /// <summary>
    /// Releases onto whatever touchingSurface currently holds, which is set by an earlier release
    /// or from outside.
    /// </summary>
    public void OnDragDropRelaseAccessor()
    {
        OnDragDropRelease(touchingSurface);
    }

    protected override void OnDragDropRelease(GameObject surface)
    {
        Debug.Log("Drag drop release occuring");

        // touchingSurface is only updated once a handler has been passed through
        // OnDragDropMoveAccessor.
        if (currentPicketHandler != null)
        {
            touchingSurface = surface;
        }

        // Int32.MinValue marks that no touch owns the item anymore.
        mTouchID = Int32.MinValue;
        if (mCollider != null)
        {
            mCollider.enabled = true;
        }

        // Find the container items we may have been dropped on
        DragDropContainer container = (surface != null) ?
            NGUITools.FindInParents<DragDropContainer>(surface) : null;

        // Is there a new parent to assign this item to?
        if (container != null)
        {
            // Picket containers allow free movement with scroll dragging off. WindowPanel allows
            // vertical movement only with scroll dragging on. Any other container keeps the
            // current restriction. Both branches expect a UIDragScrollView on this object.
            if (container.name == "Picket")
            {
                restriction = Restriction.None;
                gameObject.GetComponent<UIDragScrollView>().enabled = false;
            }

            if (container.name == "WindowPanel")
            {
                restriction = Restriction.Vertical;
                gameObject.GetComponent<UIDragScrollView>().enabled = true;
            }

            mTrans.parent = (container.reparentTarget != null) ? container.reparentTarget : container.transform;
            Vector3 pos = mTrans.localPosition;
            pos.z = 0f;
            mTrans.localPosition = pos;
        }
        else
        {
            Debug.Log("Dropped on invalid container - returning to original parent");
            mTrans.parent = mParent;
        }
        
        // Refreshes the cached parent, grid and table against the new parent, so the next drag and
        // re-layout start from here.
        mParent = mTrans.parent;
        mGrid = NGUITools.FindInParents<UIGrid>(mParent);
        mTable = NGUITools.FindInParents<UITable>(mParent);
        // Scroll-view dragging comes back everywhere except inside a Picket container.
        if (mDragScrollView != null && (container == null || container.name != "Picket"))
        {
            mDragScrollView.enabled = true;
        }

        NGUITools.MarkParentAsChanged(gameObject);

        // Re-enable the table or grid that was managing this entry
        if (mTable != null)
        {
            mTable.repositionNow = true;
        }

        if (mGrid != null)
        {
            mGrid.repositionNow = true;
        }
    }

    /// <summary>
    /// Refreshes the cached parent, grid and table after the item has been reparented by other
    /// code.
    /// </summary>
    public void UpdateGrid()
    {
        mParent = mTrans.parent;
        mGrid = NGUITools.FindInParents<UIGrid>(mParent);
        mTable = NGUITools.FindInParents<UITable>(mParent);
    }
}
