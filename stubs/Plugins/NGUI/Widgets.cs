// Stands in for NGUI's widgets (UIRect, UIWidget, UISprite, UITexture, UILabel, UIPanel, UIRoot, UIAtlas): they hold state; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    // One edge of a widget, placed relative to the target's edges: relative 0 = left/bottom, 1 = right/top, plus absolute pixels.
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;

        public void Set(float relative, float absolute)
        {
            this.relative = relative;
            this.absolute = (int)System.Math.Floor(absolute + 0.5f);
        }
    }

    public AnchorPoint leftAnchor = new AnchorPoint();
    public AnchorPoint rightAnchor = new AnchorPoint();
    public Camera anchorCamera => NGUITools.FindCameraForLayer(gameObject.layer);
    public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    [SerializeField] protected Color mColor = new Color(1f, 1f, 1f, 1f);
    [SerializeField] protected Pivot mPivot = Pivot.Center;
    [SerializeField] protected int mWidth = 100;
    [SerializeField] protected int mHeight = 100;
    [SerializeField] protected int mDepth;
    [SerializeField] protected Material mMaterial;
    [SerializeField] protected Texture mTexture;
    protected bool mChanged = true;

    public Color color { get { return mColor; } set { mColor = value; mChanged = true; } }
    public override float alpha { get { return mColor.a; } set { Color c = mColor; c.a = value; color = c; } }
    public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public int width { get { return mWidth; } set { mWidth = System.Math.Max(minWidth, value); mChanged = true; } }
    public int height { get { return mHeight; } set { mHeight = System.Math.Max(minHeight, value); mChanged = true; } }
    public int minWidth => 2;
    public int minHeight => 2;
    public virtual Material material { get { return mMaterial; } set { mMaterial = value; } }
    public virtual Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
    public Vector2 localSize => new Vector2(mWidth, mHeight);

    // Where the pivot sits inside the rectangle: (0,0) bottom-left, (1,1) top-right.
    public Vector2 pivotOffset
    {
        get
        {
            int p = (int)mPivot;
            return new Vector2((p % 3) * 0.5f, 1f - (p / 3) * 0.5f);
        }
    }

    // Bottom-left and top-right corners in the widget's own space.
    public void GetLocalRect(out Vector3 min, out Vector3 max)
    {
        Vector2 po = pivotOffset;
        min = new Vector3(-po.x * mWidth, -po.y * mHeight, 0f);
        max = new Vector3(min.x + mWidth, min.y + mHeight, 0f);
    }

    public void ResizeCollider()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box == null) return;
        Vector3 size = box.size;
        box.size = new Vector3(mWidth, mHeight, size.z);
    }

    // Marks the widget as changed; there is no geometry to rebuild.
    public void SetDirty()
    {
        mChanged = true;
    }

    public virtual void MakePixelPerfect()
    {
        Vector3 pos = transform.localPosition;
        transform.localPosition = new Vector3((float)System.Math.Round(pos.x), (float)System.Math.Round(pos.y), (float)System.Math.Round(pos.z));
        Vector3 scale = transform.localScale;
        transform.localScale = new Vector3(scale.x < 0f ? -1f : 1f, scale.y < 0f ? -1f : 1f, 1f);
    }

    protected virtual void LateUpdate()
    {
        UpdateAnchors();
    }

    // Left and right anchors against a target widget that shares this widget's parent.
    void UpdateAnchors()
    {
        if (leftAnchor.target == null || rightAnchor.target == null) return;
        float left = EdgeX(leftAnchor), right = EdgeX(rightAnchor);
        if (right - left < minWidth) right = left + minWidth;
        mWidth = (int)System.Math.Round(right - left);
        Vector3 pos = transform.localPosition;
        transform.localPosition = new Vector3(left + pivotOffset.x * mWidth, pos.y, pos.z);
    }

    static float EdgeX(AnchorPoint a)
    {
        float x = a.target.localPosition.x, min = x, max = x;
        UIWidget w = a.target.GetComponent<UIWidget>();
        if (w != null)
        {
            min = x - w.pivotOffset.x * w.width;
            max = min + w.width;
        }
        return min + (max - min) * a.relative + a.absolute;
    }
}

public abstract class UIBasicSprite : UIWidget
{
    [SerializeField] protected float mFillAmount = 1f;

    public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); mChanged = true; } }
}

public class UISpriteData
{
    public string name;
    public int x, y, width, height;
    public int borderLeft, borderRight, borderTop, borderBottom;
}

public class UIAtlas : MonoBehaviour
{
    [SerializeField] Material material;
    [SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();
    [SerializeField] UIAtlas mReplacement;

    // A replacement atlas answers in this one's place, as NGUI's reference atlases do.
    public Material spriteMaterial
    {
        get { return mReplacement != null ? mReplacement.spriteMaterial : material; }
        set { if (mReplacement != null) mReplacement.spriteMaterial = value; else material = value; }
    }

    public List<UISpriteData> spriteList
    {
        get { return mReplacement != null ? mReplacement.spriteList : mSprites; }
        set { if (mReplacement != null) mReplacement.spriteList = value; else mSprites = value; }
    }

    public UIAtlas replacement
    {
        get { return mReplacement; }
        set { mReplacement = value == this ? null : value; }
    }

    public UISpriteData GetSprite(string name)
    {
        if (string.IsNullOrEmpty(name)) return null;
        foreach (UISpriteData sd in spriteList)
            if (sd != null && sd.name == name) return sd;
        return null;
    }
}

public class UIFont : MonoBehaviour
{
}

public class UISprite : UIBasicSprite
{
    [SerializeField] UIAtlas mAtlas;
    [SerializeField] string mSpriteName;

    public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; mChanged = true; } }
    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; mChanged = true; } }
    public UISpriteData GetAtlasSprite() => mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;

    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        UISpriteData sd = GetAtlasSprite();
        if (sd == null) return;
        width = sd.width;
        height = sd.height;
    }
}

public class UITexture : UIBasicSprite
{
    public override Texture mainTexture { get { return mTexture; } set { mTexture = value; mChanged = true; } }
    public override Material material { get { return mMaterial; } set { mMaterial = value; mChanged = true; } }

    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        Texture tex = mainTexture;
        if (tex == null) return;
        width = tex.width;
        height = tex.height;
    }
}

public class UILabel : UIWidget
{
    public enum Overflow
    {
        ShrinkContent,
        ClampContent,
        ResizeFreely,
        ResizeHeight
    }

    [SerializeField] string mText = "";
    [SerializeField] int mFontSize = 16;
    [SerializeField] Color mGradientTop = new Color(1f, 1f, 1f, 1f);
    [SerializeField] Color mGradientBottom = new Color(0.7f, 0.7f, 0.7f, 1f);
    [SerializeField] bool mEncoding = true;
    [SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
    [SerializeField] int mMaxLineCount;

    public string text { get { return mText; } set { mText = value ?? ""; mChanged = true; } }
    public int fontSize { get { return mFontSize; } set { mFontSize = value; } }
    public Color gradientTop { get { return mGradientTop; } set { mGradientTop = value; } }
    public Color gradientBottom { get { return mGradientBottom; } set { mGradientBottom = value; } }
    public bool supportEncoding { get { return mEncoding; } set { mEncoding = value; } }
    public Overflow overflowMethod { get { return mOverflow; } set { mOverflow = value; } }
    public bool multiLine { get { return mMaxLineCount != 1; } set { mMaxLineCount = value ? 0 : 1; } }
    public int maxLineCount { get { return mMaxLineCount; } set { mMaxLineCount = System.Math.Max(0, value); } }

    // The text as shown: colour codes such as [FF0000] and [-] are removed when encoding is on.
    public string processedText => mEncoding ? NGUIText.StripSymbols(mText) : mText;
}

public class UIPanel : UIRect
{
    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth;
    [SerializeField] Vector2 mClipOffset;
    // Centre x, y and size z (width), w (height) of the clipping rectangle, before the offset.
    [SerializeField] Vector4 mClipRange;

    public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public Vector2 clipOffset { get { return mClipOffset; } set { mClipOffset = value; } }
    public Vector4 baseClipRegion { get { return mClipRange; } set { mClipRange = value; } }
    public Vector4 finalClipRegion => new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);

    // There are no draw calls: nothing is rendered.
    public void RebuildAllDrawCalls()
    {
    }
}

public class UIRoot : MonoBehaviour
{
    public int manualHeight = 720;
}

// Drives a widget's or panel's alpha from an animated field.
public class AnimatedAlpha : MonoBehaviour
{
    public float alpha = 1f;

    void LateUpdate()
    {
        UIRect rect = GetComponent<UIRect>();
        if (rect != null) rect.alpha = alpha;
    }
}

public class AnimatedColor : MonoBehaviour
{
    public Color color = new Color(1f, 1f, 1f, 1f);

    void LateUpdate()
    {
        UIWidget w = GetComponent<UIWidget>();
        if (w != null) w.color = color;
    }
}
