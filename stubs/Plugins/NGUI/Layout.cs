// Stands in for NGUI's layout (UIGrid, UITable) and scrolling (UIScrollView, UIDragScrollView, UICenterOnChild, SpringPanel).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
    public enum Arrangement { Horizontal, Vertical }

    public Arrangement arrangement = Arrangement.Horizontal;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool sorted;
    public bool hideInactive = true;
    public bool keepWithinPanel;
    protected bool mReposition;

    public bool repositionNow
    {
        set
        {
            if (!value) return;
            mReposition = true;
            enabled = true;
        }
    }

    protected virtual void Start()
    {
        Reposition();
        enabled = false;
    }

    protected virtual void Update()
    {
        if (mReposition) Reposition();
        enabled = false;
    }

    // The children that take a cell: active ones (unless hideInactive is off), by name when sorted.
    public List<Transform> GetChildren()
    {
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform t = transform.GetChild(i);
            if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
        }
        if (sorted) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        return list;
    }

    // Cells run from the grid's origin rightwards (Horizontal) or downwards (Vertical), maxPerLine per line.
    public virtual void Reposition()
    {
        mReposition = false;
        int x = 0, y = 0;
        foreach (Transform t in GetChildren())
        {
            float z = t.localPosition.z;
            t.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * x, -cellHeight * y, z)
                : new Vector3(cellWidth * y, -cellHeight * x, z);
            if (++x >= maxPerLine && maxPerLine > 0)
            {
                x = 0;
                ++y;
            }
        }
        if (keepWithinPanel)
        {
            UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
            if (sv != null) sv.ResetPosition();
        }
    }
}

public class UITable : UIWidgetContainer
{
    public enum Direction { Down, Up }

    public int columns;
    public Direction direction = Direction.Down;
    public Vector2 padding;
    public bool sorted;
    public bool hideInactive = true;
    protected bool mReposition;

    public bool repositionNow
    {
        set
        {
            if (!value) return;
            mReposition = true;
            enabled = true;
        }
    }

    protected virtual void Start()
    {
        Reposition();
        enabled = false;
    }

    protected virtual void Update()
    {
        if (mReposition) Reposition();
        enabled = false;
    }

    // Each child is sized by the widgets under it; rows and columns take the largest size in them (columns 0 = one row).
    public virtual void Reposition()
    {
        mReposition = false;
        List<Transform> children = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform t = transform.GetChild(i);
            if (!hideInactive || t.gameObject.activeSelf) children.Add(t);
        }
        if (sorted) children.Sort((a, b) => string.CompareOrdinal(a.name, b.name));

        int count = children.Count, cols = columns > 0 ? columns : Math.Max(count, 1);
        int rows = (count + cols - 1) / cols;
        Vector3[] mins = new Vector3[count], maxs = new Vector3[count];
        float[] colWidth = new float[cols], rowHeight = new float[Math.Max(rows, 1)];
        for (int i = 0; i < count; i++)
        {
            NGUIMath.RelativeRect(children[i], children[i], out mins[i], out maxs[i]);
            colWidth[i % cols] = Math.Max(colWidth[i % cols], maxs[i].x - mins[i].x);
            rowHeight[i / cols] = Math.Max(rowHeight[i / cols], maxs[i].y - mins[i].y);
        }

        float y = 0f;
        for (int r = 0; r < rows; r++)
        {
            float x = 0f;
            for (int c = 0; c < cols && r * cols + c < count; c++)
            {
                int i = r * cols + c;
                float py = direction == Direction.Down ? -y - padding.y - maxs[i].y : y + padding.y - mins[i].y;
                children[i].localPosition = new Vector3(x + padding.x - mins[i].x, py, children[i].localPosition.z);
                x += colWidth[c] + padding.x * 2f;
            }
            y += rowHeight[r] + padding.y * 2f;
        }
    }
}

public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted }

    public Movement movement = Movement.Horizontal;
    public float dampenStrength = 9f;
    public UIProgressBar horizontalScrollBar;
    public UIProgressBar verticalScrollBar;
    UIPanel mPanel;

    public UIPanel panel
    {
        get
        {
            if (mPanel == null) mPanel = GetComponent<UIPanel>();
            return mPanel;
        }
    }

    // The content's widgets, in the panel's space.
    public virtual Bounds bounds => NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
    public Vector3 currentMomentum { get; set; }

    // A bar's value: how much of the hidden content lies before the view (0 = at the top or left end).
    public virtual void UpdateScrollbars(bool recalculateBounds)
    {
        if (panel == null) return;
        Bounds b = bounds;
        Vector4 clip = panel.finalClipRegion;
        if (verticalScrollBar != null)
            verticalScrollBar.value = Share(b.max.y - (clip.y + clip.w * 0.5f), (clip.y - clip.w * 0.5f) - b.min.y);
        if (horizontalScrollBar != null)
            horizontalScrollBar.value = Share((clip.x - clip.z * 0.5f) - b.min.x, b.max.x - (clip.x + clip.z * 0.5f));
    }

    static float Share(float before, float after)
    {
        before = Math.Max(0f, before);
        after = Math.Max(0f, after);
        return before + after > 0.001f ? before / (before + after) : 0f;
    }

    // Moves the content so that its top-left corner meets the view's top-left corner.
    public void ResetPosition()
    {
        if (panel == null) return;
        Bounds b = bounds;
        Vector4 clip = panel.finalClipRegion;
        float dx = movement == Movement.Vertical ? 0f : (clip.x - clip.z * 0.5f) - b.min.x;
        float dy = movement == Movement.Horizontal ? 0f : (clip.y + clip.w * 0.5f) - b.max.y;
        currentMomentum = Vector3.zero;
        MoveRelative(new Vector3(dx, dy, 0f));
    }

    // The panel moves by the offset and its clipping moves back, so the content appears to move by it.
    public void MoveRelative(Vector3 relative)
    {
        if (movement == Movement.Horizontal) relative.y = 0f;
        else if (movement == Movement.Vertical) relative.x = 0f;
        relative.z = 0f;
        transform.localPosition = transform.localPosition + relative;
        if (panel != null)
        {
            Vector2 offset = panel.clipOffset;
            panel.clipOffset = new Vector2(offset.x - relative.x, offset.y - relative.y);
        }
        UpdateScrollbars(false);
    }

    // Momentum (units per second) carries the content on and dies away.
    void LateUpdate()
    {
        Vector3 m = currentMomentum;
        if (m.x == 0f && m.y == 0f && m.z == 0f) return;
        float dt = RealTime.deltaTime;
        MoveRelative(m * dt);
        m = m * (float)Math.Exp(-dampenStrength * dt);
        currentMomentum = Math.Abs(m.x) + Math.Abs(m.y) + Math.Abs(m.z) < 0.0001f ? Vector3.zero : m;
    }
}

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;

    void Start()
    {
        if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
    }

    void OnDrag(Vector2 delta)
    {
        if (scrollView != null && enabled) scrollView.MoveRelative(new Vector3(delta.x, delta.y, 0f));
    }
}

public class UICenterOnChild : MonoBehaviour
{
    public float springStrength = 8f;
    public SpringPanel.OnFinished onFinished;
    GameObject mCenteredObject;

    public GameObject centeredObject => mCenteredObject;

    // Springs the scroll view's panel until the target sits at the centre of the clipped view.
    public void CenterOn(Transform target)
    {
        UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
        if (target == null || sv == null || sv.panel == null) return;
        UIPanel panel = sv.panel;
        Transform pt = panel.transform;
        Vector3 local = pt.worldToLocalMatrix.MultiplyPoint3x4(target.position);
        Vector4 clip = panel.finalClipRegion;
        Vector3 offset = new Vector3(local.x - clip.x, local.y - clip.y, 0f);
        if (sv.movement == UIScrollView.Movement.Horizontal) offset.y = 0f;
        else if (sv.movement == UIScrollView.Movement.Vertical) offset.x = 0f;
        sv.currentMomentum = Vector3.zero;
        mCenteredObject = target.gameObject;
        SpringPanel.Begin(panel.gameObject, pt.localPosition - offset, springStrength).onFinished = onFinished;
    }
}

public class SpringPanel : MonoBehaviour
{
    public delegate void OnFinished();

    public Vector3 target;
    public float strength = 10f;
    public OnFinished onFinished;

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }

    void Update()
    {
        Vector3 before = transform.localPosition;
        Vector3 after = Vector3.Lerp(before, target, 1f - (float)Math.Exp(-strength * RealTime.deltaTime));
        bool done = (after - target).sqrMagnitude < 0.0001f;
        if (done) after = target;
        transform.localPosition = after;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            Vector2 offset = panel.clipOffset;
            panel.clipOffset = new Vector2(offset.x - (after.x - before.x), offset.y - (after.y - before.y));
        }
        if (!done) return;
        enabled = false;
        OnFinished finished = onFinished;
        onFinished = null;
        if (finished != null) finished();
    }
}
