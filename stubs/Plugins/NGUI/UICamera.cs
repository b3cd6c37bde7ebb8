// Stands in for NGUI's UICamera: event state, and clicks, presses and releases delivered as OnPress/OnClick/OnDrop
// messages (there is no pointer to raycast).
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
        GameObject go = Touch(target);
        if (go == null) return;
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

    static GameObject mPressed;

    // The left mouse button pressed over target (hit as a click hits it) and held down: hover, press, select.
    public static void SimulatePress(GameObject target)
    {
        GameObject go = Touch(target);
        if (go == null) return;
        EngineHost.MouseButton(0, true);
        mPressed = go;
        try
        {
            hoveredObject = go;
            Notify(go, "OnPress", true);
            selectedObject = go;
        }
        finally
        {
            currentTouch = null;
        }
    }

    // The held button let go over target (none: where it went down): the pressed object hears the release, then
    // target hears a click (if it is the pressed object) or the drop of the pressed object on it.
    public static void SimulateRelease(GameObject target)
    {
        GameObject pressed = mPressed;
        GameObject go = Touch(target ?? pressed, pressed);
        mPressed = null;
        EngineHost.MouseButton(0, false);
        try
        {
            hoveredObject = go;
            Notify(pressed, "OnPress", false);
            if (go != null && go == pressed) Notify(go, "OnClick", null);
            else Notify(go, "OnDrop", pressed);
        }
        finally
        {
            currentTouch = null;
        }
    }

    // The object a touch over target hits, with the touch state set for it (pressed: where the touch began).
    static GameObject Touch(GameObject target, GameObject pressed = null)
    {
        GameObject go = target;
        Collider c = go != null ? go.GetComponent<Collider>() : null;
        if (go != null && (!go.activeInHierarchy || (c != null && !c.enabled))) go = null;
        if (go == null) go = fallThrough;
        if (go == null) return null;

        Camera cam = NGUITools.FindCameraForLayer(go.layer);
        if (cam != null) lastTouchPosition = cam.WorldToScreenPoint(go.transform.position);
        RaycastHit hit = new RaycastHit();
        hit.point = go.transform.position;
        lastHit = hit;
        currentTouchID = -1;
        currentTouch = new MouseOrTouch { pos = lastTouchPosition, current = go, pressed = pressed != null ? pressed : go };
        return go;
    }
}
