// Stands in for NGUI's drag and drop (UIDragDropItem/Root/Container), named here without the UI prefix.
using UnityEngine;

// While dragged, items hang under this root.
public class DragDropRoot : MonoBehaviour
{
    public static Transform root;

    void OnEnable() { root = transform; }
    void OnDisable() { if (root == transform) root = null; }
}

// A surface that takes dropped items, under reparentTarget when one is set.
public class DragDropContainer : MonoBehaviour
{
    public Transform reparentTarget;
}

// The drag steps that subclasses refine; a drag (UICamera.SimulateDrag) reaches only the subclasses' own OnDrag... handlers.
public class DragDropItem : MonoBehaviour
{
    public enum Restriction { None, Horizontal, Vertical } // the drag axis an item accepts (kept for subclasses)

    public Restriction restriction;
    protected Transform mTrans;
    protected Transform mParent;
    protected Collider mCollider;
    protected UIRoot mRoot;
    protected UIGrid mGrid;
    protected UITable mTable;
    protected UIDragScrollView mDragScrollView;
    protected int mTouchID = int.MinValue;

    protected virtual void Start()
    {
        mTrans = transform;
        mCollider = GetComponent<Collider>();
        mDragScrollView = GetComponent<UIDragScrollView>();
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

    // Drops the item into the container under the surface, or back where it came from, and relays that parent out.
    protected virtual void OnDragDropRelease(GameObject surface)
    {
        mTouchID = int.MinValue;
        if (mCollider != null) mCollider.enabled = true;
        DragDropContainer container = NGUITools.FindInParents<DragDropContainer>(surface);
        mTrans.parent = container == null ? mParent : container.reparentTarget != null ? container.reparentTarget : container.transform;
        if (mDragScrollView != null) mDragScrollView.enabled = true;
        UIGrid grid = NGUITools.FindInParents<UIGrid>(mTrans.parent);
        UITable table = NGUITools.FindInParents<UITable>(mTrans.parent);
        if (grid != null) grid.repositionNow = true;
        if (table != null) table.repositionNow = true;
        NGUITools.MarkParentAsChanged(gameObject);
    }
}
