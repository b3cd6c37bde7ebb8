// Stands in for NGUI's UICamera: event state, and clicks delivered as OnPress/OnClick messages (there is no pointer to raycast).
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 delta;
        public Vector2 totalDelta;
        public GameObject current;
        public GameObject pressed;
    }

    public static readonly List<UICamera> list = new List<UICamera>();
    public static Vector2 lastTouchPosition;
    public static RaycastHit lastHit;
    public static int currentTouchID = -1;
    public static MouseOrTouch currentTouch;
    public static GameObject fallThrough;
    static GameObject mHover;
    static GameObject mSelected;

    public static GameObject hoveredObject
    {
        get { return mHover; }
        set
        {
            if (mHover == value) return;
            GameObject old = mHover;
            mHover = value;
            Notify(old, "OnHover", false);
            Notify(value, "OnHover", true);
        }
    }

    // The old selection hears OnSelect(false) before the new one hears OnSelect(true).
    public static GameObject selectedObject
    {
        get { return mSelected; }
        set
        {
            if (mSelected == value) return;
            GameObject old = mSelected;
            mSelected = value;
            Notify(old, "OnSelect", false);
            Notify(value, "OnSelect", true);
        }
    }

    public static Camera mainCamera
    {
        get
        {
            foreach (UICamera uc in list)
            {
                Camera cam = uc != null && uc.enabled ? uc.GetComponent<Camera>() : null;
                if (cam != null) return cam;
            }
            return null;
        }
    }

    void OnEnable()
    {
        if (!list.Contains(this)) list.Add(this);
    }

    void OnDisable()
    {
        list.Remove(this);
    }

    // Sends the message to every script on an active object; objects without a receiver are fine.
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (go == null || !NGUITools.GetActive(go)) return;
        go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    // What a mouse click on target does: press, release and click, with the touch state the handlers read.
    // A target that is inactive or whose collider is off cannot be hit, so the click falls through.
    public static void SimulateClick(GameObject target)
    {
        GameObject go = target;
        if (go != null && !CanBeHit(go)) go = null;
        if (go == null) go = fallThrough;
        if (go == null) return;

        Camera cam = NGUITools.FindCameraForLayer(go.layer);
        if (cam != null)
        {
            Vector3 screen = cam.WorldToScreenPoint(go.transform.position);
            lastTouchPosition = new Vector2(screen.x, screen.y);
        }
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

    static bool CanBeHit(GameObject go)
    {
        if (!NGUITools.GetActive(go)) return false;
        Collider c = go.GetComponent<Collider>();
        return c == null || c.enabled;
    }
}
