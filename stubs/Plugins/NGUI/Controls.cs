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
    protected bool mInitDone;
    protected UIWidget mWidget;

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

    // Enabled means the script is enabled and its collider (if any) can be hit.
    public override bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            Collider c = GetComponent<Collider>();
            return c == null || c.enabled;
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
    protected bool mInitDone;

    // What the label shows before anything is typed becomes the default text.
    protected void Init()
    {
        if (mInitDone || label == null) return;
        mInitDone = true;
        mDefaultText = label.text;
        mDefaultColor = label.color;
        UpdateLabel();
    }

    void Start()
    {
        Init();
    }

    public string defaultText
    {
        get { Init(); return mDefaultText; }
        set { Init(); mDefaultText = value ?? ""; UpdateLabel(); }
    }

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
            current = this;
            try { EventDelegate.Execute(onChange); }
            finally { current = null; }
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

    public void Submit()
    {
        current = this;
        try { EventDelegate.Execute(onSubmit); }
        finally { current = null; }
    }

    // An empty, unselected input shows its default text in the label's own colour.
    protected void UpdateLabel()
    {
        if (label == null || !mInitDone) return;
        bool selected = isSelected;
        if (string.IsNullOrEmpty(mValue) && !selected)
        {
            label.text = mDefaultText;
            label.color = mDefaultColor;
        }
        else
        {
            label.text = mValue;
            label.color = selected ? activeTextColor : mDefaultColor;
        }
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

public class UIToggle : UIWidgetContainer
{
    static readonly List<UIToggle> list = new List<UIToggle>();
    public static UIToggle current;

    public int group;
    public bool startsActive;
    public List<EventDelegate> onChange = new List<EventDelegate>();
    bool mIsActive;
    bool mStarted;

    public bool value
    {
        get { return mStarted ? mIsActive : startsActive; }
        set
        {
            if (!mStarted) startsActive = value;
            else Set(value);
        }
    }

    void OnEnable() { if (!list.Contains(this)) list.Add(this); }
    void OnDisable() { list.Remove(this); }

    void Start()
    {
        if (mStarted) return;
        mStarted = true;
        mIsActive = !startsActive;
        Set(startsActive);
    }

    // In a group only one toggle is on: a click does not turn the active one off.
    void OnClick()
    {
        if (!enabled) return;
        if (group != 0 && mIsActive) return;
        value = !value;
    }

    void Set(bool state)
    {
        if (mIsActive == state) return;
        if (state && group != 0)
        {
            foreach (UIToggle other in list.ToArray())
                if (other != this && other.group == group && other.mStarted) other.Set(false);
        }
        mIsActive = state;
        UIToggle previous = current;
        current = this;
        try { EventDelegate.Execute(onChange); }
        finally { current = previous; }
    }
}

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
