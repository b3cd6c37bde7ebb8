// Stands in for NGUI's helpers NGUITools, NGUIMath and NGUIText (the members this project calls).
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public static class NGUITools
{
    // The UI camera on that layer, else any camera on it, else the main camera.
    public static Camera FindCameraForLayer(int layer)
    {
        foreach (UICamera uc in UICamera.list)
            if (uc != null && uc.gameObject.layer == layer && uc.GetComponent<Camera>() != null) return uc.GetComponent<Camera>();
        foreach (Camera cam in Object.FindObjectsOfType<Camera>())
            if (cam.gameObject.layer == layer) return cam;
        return Camera.main;
    }

    // Marks an asset as changed for the editor; a running game has nothing to save.
    public static void SetDirty(UnityEngine.Object obj)
    {
    }

    public static GameObject AddChild(GameObject parent, bool undo) => Attach(parent, new GameObject());

    public static GameObject AddChild(GameObject parent, GameObject prefab) => Attach(parent, Object.Instantiate(prefab) as GameObject);

    // Under parent, at its origin with unit scale, on its layer.
    static GameObject Attach(GameObject parent, GameObject go)
    {
        if (go == null || parent == null) return go;
        Transform t = go.transform;
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = Vector3.one;
        go.layer = parent.layer;
        return go;
    }

    public static T FindInParents<T>(GameObject go) where T : Component => go == null ? null : FindInParents<T>(go.transform);

    public static T FindInParents<T>(Transform trans) where T : Component
    {
        for (Transform t = trans; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    // A destroyed object leaves its parent at once, so grids and tables no longer count it.
    public static void Destroy(UnityEngine.Object obj)
    {
        if (obj == null) return;
        GameObject go = obj as GameObject;
        if (go != null) go.transform.parent = null;
        Object.Destroy(obj);
    }

    public static void DestroyImmediate(UnityEngine.Object obj)
    {
        if (obj != null) Object.DestroyImmediate(obj);
    }

    public static void SetActive(GameObject go, bool state)
    {
        if (go != null) go.SetActive(state);
    }

    // Widgets here look their panel up when asked rather than caching it, so a new parent needs nothing more.
    public static void MarkParentAsChanged(GameObject go)
    {
    }
}

public static class NGUIMath
{
    // The world-space box around every enabled widget under trans.
    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
    {
        Vector3 min, max;
        RelativeRect(null, trans, out min, out max);
        return MakeBounds(min, max);
    }

    // The box around the widgets under content, in relativeTo's space.
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        Vector3 min, max;
        RelativeRect(relativeTo, content, out min, out max);
        return MakeBounds(min, max);
    }

    // Corners of the widgets under content, in relativeTo's space (world space when null).
    internal static void RelativeRect(Transform relativeTo, Transform content, out Vector3 min, out Vector3 max)
    {
        bool any = false;
        min = max = relativeTo == null ? content.position : Vector3.zero;
        foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>())
        {
            if (!w.enabled) continue;
            Vector3 lo, hi;
            w.GetLocalRect(out lo, out hi);
            foreach (Vector3 corner in new[] { lo, hi, new Vector3(lo.x, hi.y, 0f), new Vector3(hi.x, lo.y, 0f) })
            {
                Vector3 p = w.transform.TransformPoint(corner);
                if (relativeTo != null) p = relativeTo.worldToLocalMatrix.MultiplyPoint3x4(p);
                min = any ? new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z)) : p;
                max = any ? new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z)) : p;
                any = true;
            }
        }
    }

    static Bounds MakeBounds(Vector3 min, Vector3 max)
    {
        Bounds b = new Bounds();
        b.min = min;
        b.max = max;
        return b;
    }
}

public static class NGUIText
{
    // "RRGGBB" in hex, as written inside NGUI's [..] colour codes.
    public static string EncodeColor(Color c) => Channel(c.r) + Channel(c.g) + Channel(c.b);

    static string Channel(float v) => ((int)Math.Round(Math.Clamp(v, 0f, 1f) * 255f)).ToString("X2");
}
