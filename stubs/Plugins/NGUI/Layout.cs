// Stands in for NGUI's layout (UIGrid, UITable) and scrolling (UIScrollView, UIDragScrollView, UICenterOnChild, SpringPanel).
using System;
using System.Collections.Generic;
using UnityEngine;

// Lays its children out in Start and in the frame after repositionNow is set.
public abstract class UILayout : UIWidgetContainer
{
    public bool sorted;
    public bool hideInactive = true;
    protected bool mReposition;

    public bool repositionNow { set { if (value) { mReposition = true; enabled = true; } } }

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

    // The children that take part: active ones (unless hideInactive is off), by name when sorted.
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

    public abstract void Reposition();
}

public class UIGrid : UILayout
{
    public enum Arrangement { Horizontal, Vertical }

    public Arrangement arrangement = Arrangement.Horizontal;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool keepWithinPanel;

    // Cells run from the grid's origin rightwards (Horizontal) or downwards (Vertical), maxPerLine to a line.
    public override void Reposition()
    {
        mReposition = false;
        int x = 0, y = 0;
        foreach (Transform t in GetChildren())
        {
            float z = t.localPosition.z;
            t.localPosition = arrangement == Arrangement.Horizontal ? new Vector3(cellWidth * x, -cellHeight * y, z) : new Vector3(cellWidth * y, -cellHeight * x, z);
            if (++x >= maxPerLine && maxPerLine > 0)
            {
                x = 0;
                ++y;
            }
        }
        UIScrollView sv = keepWithinPanel ? NGUITools.FindInParents<UIScrollView>(gameObject) : null;
        if (sv != null) sv.ResetPosition();
    }
}

public class UITable : UILayout
{
    public int columns;
    public Vector2 padding;

    // Children are sized by the widgets under them and placed left to right, top down, columns to a row
    // (0: one row); each column is as wide and each row as tall as its largest child, plus padding.
    public override void Reposition()
    {
        mReposition = false;
        List<Transform> children = GetChildren();
        int count = children.Count, cols = columns > 0 ? columns : Math.Max(count, 1);
        Vector3[] mins = new Vector3[count], maxs = new Vector3[count];
        float[] colWidth = new float[cols], rowHeight = new float[(count + cols - 1) / cols];
        for (int i = 0; i < count; i++)
        {
            NGUIMath.RelativeRect(children[i], children[i], out mins[i], out maxs[i]);
            colWidth[i % cols] = Math.Max(colWidth[i % cols], maxs[i].x - mins[i].x + padding.x * 2f);
            rowHeight[i / cols] = Math.Max(rowHeight[i / cols], maxs[i].y - mins[i].y + padding.y * 2f);
        }
        float x = 0f, y = 0f;
        for (int i = 0; i < count; i++)
        {
            if (i % cols == 0 && i > 0)
            {
                x = 0f;
                y += rowHeight[i / cols - 1];
            }
            children[i].localPosition = new Vector3(x + padding.x - mins[i].x, -y - padding.y - maxs[i].y, children[i].localPosition.z);
            x += colWidth[i % cols];
        }
    }
}

// The panel moves and its clipping moves back the other way, so the content slides inside the view.
public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted }

    public Movement movement = Movement.Horizontal;
    public float dampenStrength = 9f;
    public UIProgressBar horizontalScrollBar;
    public UIProgressBar verticalScrollBar;

    public UIPanel panel => GetComponent<UIPanel>();
    public virtual Bounds bounds => NGUIMath.CalculateRelativeWidgetBounds(transform, transform);
    public Vector3 currentMomentum { get; set; }

    // A bar's value is the share of hidden content that lies before the view (0 = at the top or left end).
    public virtual void UpdateScrollbars(bool recalculateBounds)
    {
        if (panel == null) return;
        Bounds b = bounds;
        Vector4 clip = panel.finalClipRegion;
        if (verticalScrollBar != null) verticalScrollBar.value = Share(b.max.y - (clip.y + clip.w * 0.5f), (clip.y - clip.w * 0.5f) - b.min.y);
        if (horizontalScrollBar != null) horizontalScrollBar.value = Share((clip.x - clip.z * 0.5f) - b.min.x, b.max.x - (clip.x + clip.z * 0.5f));
    }

    static float Share(float before, float after)
    {
        before = Math.Max(0f, before);
        after = Math.Max(0f, after);
        return before + after > 0.001f ? before / (before + after) : 0f;
    }

    // Brings the content's top-left corner to the view's top-left corner.
    public void ResetPosition()
    {
        if (panel == null) return;
        Bounds b = bounds;
        Vector4 clip = panel.finalClipRegion;
        currentMomentum = Vector3.zero;
        MoveRelative(new Vector3((clip.x - clip.z * 0.5f) - b.min.x, (clip.y + clip.w * 0.5f) - b.max.y, 0f));
    }

    public void MoveRelative(Vector3 relative)
    {
        if (movement == Movement.Horizontal) relative.y = 0f;
        else if (movement == Movement.Vertical) relative.x = 0f;
        relative.z = 0f;
        transform.localPosition = transform.localPosition + relative;
        if (panel != null) panel.clipOffset = new Vector2(panel.clipOffset.x - relative.x, panel.clipOffset.y - relative.y);
        UpdateScrollbars(false);
    }

    // Momentum (units per second) carries the content on and dies away.
    void LateUpdate()
    {
        Vector3 m = currentMomentum;
        if (m == Vector3.zero) return;
        float dt = RealTime.deltaTime;
        MoveRelative(m * dt);
        m = m * (float)Math.Exp(-dampenStrength * dt);
        currentMomentum = m.sqrMagnitude < 1e-8f ? Vector3.zero : m;
    }
}

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;

    void Start()
    {
        if (scrollView == null) scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
    }
}

public class UICenterOnChild : MonoBehaviour
{
    public float springStrength = 8f;
    public SpringPanel.OnFinished onFinished;

    public GameObject centeredObject { get; private set; }

    // Springs the scroll view's panel until the target sits at the centre of the view.
    public void CenterOn(Transform target)
    {
        UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
        if (target == null || sv == null || sv.panel == null) return;
        Transform pt = sv.panel.transform;
        Vector3 local = pt.worldToLocalMatrix.MultiplyPoint3x4(target.position);
        Vector4 clip = sv.panel.finalClipRegion;
        Vector3 offset = new Vector3(sv.movement == UIScrollView.Movement.Vertical ? 0f : local.x - clip.x, sv.movement == UIScrollView.Movement.Horizontal ? 0f : local.y - clip.y, 0f);
        sv.currentMomentum = Vector3.zero;
        centeredObject = target.gameObject;
        SpringPanel.Begin(pt.gameObject, pt.localPosition - offset, springStrength).onFinished = onFinished;
    }
}

// Eases a panel to a position (moving its clipping back the same way), then calls onFinished.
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
        if (panel != null) panel.clipOffset = new Vector2(panel.clipOffset.x - (after.x - before.x), panel.clipOffset.y - (after.y - before.y));
        if (!done) return;
        enabled = false;
        OnFinished finished = onFinished;
        onFinished = null;
        if (finished != null) finished();
    }
}
