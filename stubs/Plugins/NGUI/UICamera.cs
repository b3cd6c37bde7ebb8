// Stands in for NGUI's UICamera: event state, and clicks and drags delivered as OnPress/OnClick/OnDrag... messages (there is no pointer to raycast).
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 pos, delta, totalDelta;
        public GameObject current, pressed;
    }

    public static readonly List<UICamera> list = new List<UICamera>();
    public static Vector2 lastTouchPosition;
    public static RaycastHit lastHit;
    public static int currentTouchID = -1;
    public static MouseOrTouch currentTouch;
    public static GameObject fallThrough;
    static GameObject mHover, mSelected;

    public static GameObject hoveredObject
    {
        get { return mHover; }
        set { Change(ref mHover, value, "OnHover"); }
    }

    // The old selection hears OnSelect(false) before the new one hears OnSelect(true).
    public static GameObject selectedObject
    {
        get { return mSelected; }
        set { Change(ref mSelected, value, "OnSelect"); }
    }

    static void Change(ref GameObject field, GameObject value, string message)
    {
        if (field == value) return;
        GameObject old = field;
        field = value;
        Notify(old, message, false);
        Notify(value, message, true);
    }

    public static Camera mainCamera
    {
        get
        {
            UICamera uc = list.Find(c => c != null && c.enabled && c.GetComponent<Camera>() != null);
            return uc != null ? uc.GetComponent<Camera>() : null;
        }
    }

    void OnEnable() { if (!list.Contains(this)) list.Add(this); }
    void OnDisable() { list.Remove(this); }

    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go != null && go.activeInHierarchy) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    // What a mouse click on target does: hover, press (which selects), release and click, with the touch
    // state the handlers read. A target that is inactive or whose collider is off cannot be hit, so the
    // click goes to fallThrough (if set).
    public static void SimulateClick(GameObject target)
    {
        GameObject go = target;
        Collider c = go != null ? go.GetComponent<Collider>() : null;
        if (go != null && (!go.activeInHierarchy || (c != null && !c.enabled))) go = null;
        if (go == null) go = fallThrough;
        if (go == null) return;

        Camera cam = NGUITools.FindCameraForLayer(go.layer);
        if (cam != null) lastTouchPosition = cam.WorldToScreenPoint(go.transform.position);
        RaycastHit hit = new RaycastHit();
        hit.point = go.transform.position;
        lastHit = hit;
        currentTouchID = -1;
        currentTouch = new MouseOrTouch { pos = lastTouchPosition, current = go, pressed = go };
        try
        {
            hoveredObject = go;
            Notify(go, "OnPress", true);
            selectedObject = go;
            Notify(go, "OnPress", false);
            Notify(go, "OnClick", null);
        }
        finally
        {
            currentTouch = null;
        }
    }

    // What a mouse drag from source, released over target, does: press on source, OnDragStart, one OnDrag move by the
    // screen distance between the two (the touch's totalDelta), then the release over target (lastHit names target's
    // collider): OnDragEnd and release on source, OnDrop on target.
    public static void SimulateDrag(GameObject source, GameObject target)
    {
        if (source == null || target == null || !source.activeInHierarchy) return;
        Camera cam = NGUITools.FindCameraForLayer(source.layer);
        Vector2 from = cam.WorldToScreenPoint(source.transform.position), to = cam.WorldToScreenPoint(target.transform.position);
        lastTouchPosition = from;
        currentTouchID = -1;
        currentTouch = new MouseOrTouch { pos = from, current = source, pressed = source };
        try
        {
            hoveredObject = source;
            Notify(source, "OnPress", true);
            selectedObject = source;
            Notify(source, "OnDragStart", null);
            currentTouch.delta = currentTouch.totalDelta = to - from;
            currentTouch.pos = lastTouchPosition = to;
            currentTouch.current = target;
            Notify(source, "OnDrag", to - from);
            Collider c = target.GetComponent<Collider>();
            Vector3 forward = cam.transform.forward;
            RaycastHit hit;
            if (c == null || !c.Raycast(new Ray(target.transform.position - forward * 100f, forward), out hit, 200f))
            {
                hit = new RaycastHit();
                hit.point = target.transform.position;
            }
            lastHit = hit;
            Notify(source, "OnDragEnd", null);
            Notify(source, "OnPress", false);
            Notify(target, "OnDrop", source);
        }
        finally
        {
            currentTouch = null;
        }
    }
}
