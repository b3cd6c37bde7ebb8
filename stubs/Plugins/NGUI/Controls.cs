// Stands in for NGUI's controls (UIButtonColor, UIButton, UIInput, UIProgressBar, UIScrollBar, UIToggle, UIPopupList).
using System.Collections.Generic;
using UnityEngine;

public class UIWidgetContainer : MonoBehaviour
{
}

public class UIButtonColor : UIWidgetContainer
{
    public GameObject tweenTarget;
    public Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);
    [SerializeField] protected Color mDefaultColor;
    protected UIWidget mWidget;
    bool mInitDone;

    // The default colour is the target widget's colour when the button first looks at it.
    protected void Init()
    {
        if (mInitDone) return;
        mInitDone = true;
        if (tweenTarget == null) tweenTarget = gameObject;
        mWidget = tweenTarget.GetComponent<UIWidget>();
        if (mWidget != null) mDefaultColor = mWidget.color;
    }

    public Color defaultColor
    {
        get { Init(); return mDefaultColor; }
        set { Init(); mDefaultColor = value; if (isEnabled) SetWidgetColor(value); }
    }

    public virtual bool isEnabled { get { return enabled; } set { enabled = value; } }

    protected void SetWidgetColor(Color c)
    {
        Init();
        if (mWidget != null) mWidget.color = c;
    }
}

public class UIButton : UIButtonColor
{
    public static UIButton current;
    public List<EventDelegate> onClick = new List<EventDelegate>();

    // Enabled: the script is on and its collider (if any) can be hit. A disabled button shows disabledColor.
    public override bool isEnabled
    {
        get
        {
            Collider c = GetComponent<Collider>();
            return enabled && (c == null || c.enabled);
        }
        set
        {
            if (isEnabled == value) return;
            Collider c = GetComponent<Collider>();
            if (c != null) c.enabled = value;
            else enabled = value;
            SetWidgetColor(value ? defaultColor : disabledColor);
        }
    }

    protected virtual void OnClick()
    {
        if (current != null || !isEnabled) return;
        current = this;
        try { EventDelegate.Execute(onClick); }
        finally { current = null; }
    }
}

public class UIInput : MonoBehaviour
{
    public static UIInput current;

    public UILabel label;
    public int characterLimit;
    public Color activeTextColor = new Color(1f, 1f, 1f, 1f);
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] protected string mValue = "";
    protected string mDefaultText = "";
    protected Color mDefaultColor = new Color(1f, 1f, 1f, 1f);
    bool mInitDone;

    // What the label shows before anything is typed becomes the default text.
    protected void Init()
    {
        if (mInitDone || label == null) return;
        mInitDone = true;
        mDefaultText = label.text;
        mDefaultColor = label.color;
        UpdateLabel();
    }

    void Start() { Init(); }

    public string defaultText { get { Init(); return mDefaultText; } set { Init(); mDefaultText = value ?? ""; UpdateLabel(); } }

    // A new value is cut to characterLimit; a change runs onChange.
    public string value
    {
        get { return mValue; }
        set
        {
            Init();
            if (value == null) value = "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (mValue == value) return;
            mValue = value;
            UpdateLabel();
            Run(onChange);
        }
    }

    public string text { get { return value; } set { this.value = value; } }

    public bool isSelected
    {
        get { return UICamera.selectedObject == gameObject; }
        set
        {
            if (value) UICamera.selectedObject = gameObject;
            else if (isSelected) UICamera.selectedObject = null;
        }
    }

    protected virtual void OnSelect(bool isSelected)
    {
        Init();
        UpdateLabel();
    }

    public void Submit() { Run(onSubmit); }

    void Run(List<EventDelegate> list)
    {
        current = this;
        try { EventDelegate.Execute(list); }
        finally { current = null; }
    }

    // An empty, unselected input shows its default text; a selected one shows its value in activeTextColor.
    protected void UpdateLabel()
    {
        if (label == null || !mInitDone) return;
        bool selected = isSelected;
        label.text = string.IsNullOrEmpty(mValue) && !selected ? mDefaultText : mValue;
        label.color = selected ? activeTextColor : mDefaultColor;
    }
}

public class UIProgressBar : UIWidgetContainer
{
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] protected float mValue = 1f;

    public float value
    {
        get { return mValue; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (mValue == v) return;
            mValue = v;
            EventDelegate.Execute(onChange);
        }
    }
}

public class UIScrollBar : UIProgressBar
{
}

public class UISlider : UIProgressBar
{
}

// In a group (group != 0) at most one toggle is on; a click does not turn the one that is on off.
public class UIToggle : UIWidgetContainer
{
    static readonly List<UIToggle> list = new List<UIToggle>();
    public static UIToggle current;

    public int group;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] bool mIsActive;

    public bool value
    {
        get { return mIsActive; }
        set
        {
            if (mIsActive == value) return;
            if (value && group != 0)
                foreach (UIToggle other in list.ToArray())
                    if (other != this && other.group == group) other.value = false;
            mIsActive = value;
            UIToggle previous = current;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = previous; }
        }
    }

    void OnEnable() { if (!list.Contains(this)) list.Add(this); }
    void OnDisable() { list.Remove(this); }
    void OnClick() { if (enabled && !(group != 0 && mIsActive)) value = !value; }
}

// The list itself is not shown: the value is set by code (or the start) and a change runs onChange.
public class UIPopupList : UIWidgetContainer
{
    public static UIPopupList current;

    public List<string> items = new List<string>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] string mSelectedItem;

    public string value
    {
        get { return mSelectedItem; }
        set
        {
            if (mSelectedItem == value) return;
            mSelectedItem = value;
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = null; }
        }
    }
}
