// Stands in for NGUI's drag and drop (UIDragDropItem/Root/Container), named here without the UI prefix.
using UnityEngine;

// While dragged, items hang under this root.
public class DragDropRoot : MonoBehaviour
{
    public static Transform root;

    void OnEnable() { root = transform; }

    void OnDisable()
    {
        if (root == transform) root = null;
    }
}

// A surface that takes dropped items, under reparentTarget when one is set.
public class DragDropContainer : MonoBehaviour
{
    public Transform reparentTarget;
}

public class DragDropItem : MonoBehaviour
{
    public enum Restriction
    {
        None,
        Horizontal,
        Vertical
    }

    public Restriction restriction;
    protected Transform mTrans;
    protected Transform mParent;
    protected Collider mCollider;
    protected UIRoot mRoot;
    protected UIGrid mGrid;
    protected UITable mTable;
    protected UIDragScrollView mDragScrollView;
    protected int mTouchID = int.MinValue;
    protected bool mDragging;

    protected virtual void Start()
    {
        mTrans = transform;
        mCollider = GetComponent<Collider>();
        mDragScrollView = GetComponent<UIDragScrollView>();
    }

    // A drag along the restricted axis moves the item; other drags are left to the scroll view.
    void OnDragStart()
    {
        if (!enabled || mTouchID != int.MinValue) return;
        if (restriction != Restriction.None && UICamera.currentTouch != null)
        {
            Vector2 d = UICamera.currentTouch.totalDelta;
            bool vertical = System.Math.Abs(d.y) > System.Math.Abs(d.x);
            if (vertical != (restriction == Restriction.Vertical)) return;
        }
        mTouchID = UICamera.currentTouchID;
        mDragging = true;
        OnDragDropStart();
    }

    void OnDrag(Vector2 delta)
    {
        if (mDragging && enabled && mTouchID == UICamera.currentTouchID) OnDragDropMove(new Vector3(delta.x, delta.y, 0f));
    }

    void OnDragEnd()
    {
        if (!mDragging || !enabled || mTouchID != UICamera.currentTouchID) return;
        mDragging = false;
        OnDragDropRelease(UICamera.hoveredObject);
    }

    // Lifts the item out of its grid or table and under the drag root.
    protected virtual void OnDragDropStart()
    {
        if (mDragScrollView != null) mDragScrollView.enabled = false;
        if (mCollider != null) mCollider.enabled = false;
        mParent = mTrans.parent;
        mRoot = NGUITools.FindInParents<UIRoot>(mParent);
        mGrid = NGUITools.FindInParents<UIGrid>(mParent);
        mTable = NGUITools.FindInParents<UITable>(mParent);
        if (DragDropRoot.root != null) mTrans.parent = DragDropRoot.root;
        if (mGrid != null) mGrid.repositionNow = true;
        if (mTable != null) mTable.repositionNow = true;
    }

    protected virtual void OnDragDropMove(Vector3 delta)
    {
        mTrans.localPosition = mTrans.localPosition + delta;
    }

    // Drops the item into the container under the surface, or back where it came from.
    protected virtual void OnDragDropRelease(GameObject surface)
    {
        mTouchID = int.MinValue;
        if (mCollider != null) mCollider.enabled = true;
        DragDropContainer container = surface != null ? NGUITools.FindInParents<DragDropContainer>(surface) : null;
        if (container != null) mTrans.parent = container.reparentTarget != null ? container.reparentTarget : container.transform;
        else mTrans.parent = mParent;
        if (mDragScrollView != null) mDragScrollView.enabled = true;
        UIGrid grid = NGUITools.FindInParents<UIGrid>(mTrans.parent);
        UITable table = NGUITools.FindInParents<UITable>(mTrans.parent);
        if (grid != null) grid.repositionNow = true;
        if (table != null) table.repositionNow = true;
        NGUITools.MarkParentAsChanged(gameObject);
    }
}
