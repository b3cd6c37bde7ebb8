// Stands in for NGUI's helpers NGUITools, NGUIMath and NGUIText (the members this project calls).
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

public static class NGUITools
{
    // The UI camera on that layer, else any camera on it, else the main camera.
    public static Camera FindCameraForLayer(int layer)
    {
        foreach (UICamera uc in UICamera.list)
        {
            Camera cam = uc != null ? uc.GetComponent<Camera>() : null;
            if (cam != null && uc.gameObject.layer == layer) return cam;
        }
        Camera[] cams = Object.FindObjectsOfType<Camera>();
        if (cams != null)
            foreach (Camera cam in cams)
                if (cam != null && cam.gameObject.layer == layer) return cam;
        return Camera.main;
    }

    // Marks an asset as changed for the editor; a running game has nothing to save.
    public static void SetDirty(UnityEngine.Object obj)
    {
    }

    public static GameObject AddChild(GameObject parent, bool undo)
    {
        return Attach(parent, new GameObject());
    }

    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        return Attach(parent, Object.Instantiate(prefab) as GameObject);
    }

    static GameObject Attach(GameObject parent, GameObject go)
    {
        if (go == null || parent == null) return go;
        Transform t = go.transform;
        t.parent = parent.transform;
        t.localPosition = Vector3.zero;
        t.localRotation = Quaternion.identity;
        t.localScale = new Vector3(1f, 1f, 1f);
        go.layer = parent.layer;
        return go;
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        return go == null ? null : FindInParents<T>(go.transform);
    }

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

    // Active itself and in all its parents.
    public static bool GetActive(GameObject go)
    {
        if (go == null) return false;
        for (Transform t = go.transform; t != null; t = t.parent)
            if (!t.gameObject.activeSelf) return false;
        return true;
    }
}

public static class NGUIMath
{
    // The world-space box around every enabled widget under trans.
    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
    {
        bool any = false;
        Vector3 min = trans.position, max = min;
        foreach (UIWidget w in trans.GetComponentsInChildren<UIWidget>())
        {
            if (!w.enabled) continue;
            Vector3 lo, hi;
            w.GetLocalRect(out lo, out hi);
            Add(w.transform.TransformPoint(lo.x, lo.y, 0f), ref any, ref min, ref max);
            Add(w.transform.TransformPoint(hi.x, hi.y, 0f), ref any, ref min, ref max);
            Add(w.transform.TransformPoint(lo.x, hi.y, 0f), ref any, ref min, ref max);
            Add(w.transform.TransformPoint(hi.x, lo.y, 0f), ref any, ref min, ref max);
        }
        return MakeBounds(min, max);
    }

    // The box around the widgets under content, in relativeTo's space.
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        Vector3 min, max;
        RelativeRect(relativeTo, content, out min, out max);
        return MakeBounds(min, max);
    }

    internal static void RelativeRect(Transform relativeTo, Transform content, out Vector3 min, out Vector3 max)
    {
        bool any = false;
        min = max = Vector3.zero;
        Matrix4x4 toLocal = relativeTo.worldToLocalMatrix;
        foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>())
        {
            if (!w.enabled) continue;
            Vector3 lo, hi;
            w.GetLocalRect(out lo, out hi);
            Add(toLocal.MultiplyPoint3x4(w.transform.TransformPoint(lo.x, lo.y, 0f)), ref any, ref min, ref max);
            Add(toLocal.MultiplyPoint3x4(w.transform.TransformPoint(hi.x, hi.y, 0f)), ref any, ref min, ref max);
        }
    }

    static void Add(Vector3 p, ref bool any, ref Vector3 min, ref Vector3 max)
    {
        if (!any)
        {
            min = max = p;
            any = true;
            return;
        }
        min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
        max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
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
    // "RRGGBB" in hex, as written inside [..] colour codes.
    public static string EncodeColor(Color c)
    {
        return Channel(c.r) + Channel(c.g) + Channel(c.b);
    }

    static string Channel(float v)
    {
        return ((int)Math.Round(Math.Clamp(v, 0f, 1f) * 255f)).ToString("X2");
    }

    // Removes colour codes: [RRGGBB], [RRGGBBAA] and [-].
    public static string StripSymbols(string text)
    {
        if (string.IsNullOrEmpty(text) || text.IndexOf('[') < 0) return text;
        StringBuilder sb = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            int len = SymbolLength(text, i);
            if (len > 0) i += len - 1;
            else sb.Append(text[i]);
        }
        return sb.ToString();
    }

    static int SymbolLength(string text, int i)
    {
        if (text[i] != '[') return 0;
        if (i + 2 < text.Length && text[i + 1] == '-' && text[i + 2] == ']') return 3;
        foreach (int digits in new[] { 6, 8 })
        {
            if (i + digits + 1 >= text.Length || text[i + digits + 1] != ']') continue;
            bool hex = true;
            for (int k = 1; k <= digits; k++) hex &= Uri.IsHexDigit(text[i + k]);
            if (hex) return digits + 2;
        }
        return 0;
    }
}
