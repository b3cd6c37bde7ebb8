// Stands in for NGUI's widgets (UIRect, UIWidget, UISprite, UITexture, UILabel, UIPanel, UIRoot, UIAtlas): they hold state; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Widgets and panels here only keep their colour, size, pivot, depth, sprite, text and clip values
/// as plain fields behind NGUI's property names, so reading a property gives back what was last
/// set. Widget corners come from the pivot in GetLocalRect, which the bounds helpers use to measure
/// content, and a panel's clip offset shifts its stored range to give the visible region.
/// </summary>
public abstract class UIRect : MonoBehaviour
{
    // One edge of a widget against its target: relative 0 = left/bottom edge, 1 = right/top, plus absolute pixels.
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;

        public void Set(float relative, float absolute)
        {
            this.relative = relative;
            this.absolute = (int)Math.Floor(absolute + 0.5f);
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

    public Color color { get { return mColor; } set { mColor = value; } }
    public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
    public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public int width { get { return mWidth; } set { mWidth = Math.Max(minWidth, value); } }
    public int height { get { return mHeight; } set { mHeight = Math.Max(2, value); } }
    public int minWidth => 2;
    public virtual Material material { get { return mMaterial; } set { mMaterial = value; } }
    public virtual Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
    public Vector2 localSize => new Vector2(mWidth, mHeight);

    // Bottom-left and top-right corners in the widget's own space, from its pivot.
    public void GetLocalRect(out Vector3 min, out Vector3 max)
    {
        int p = (int)mPivot;
        min = new Vector3(-(p % 3) * 0.5f * mWidth, -(1f - (p / 3) * 0.5f) * mHeight, 0f);
        max = new Vector3(min.x + mWidth, min.y + mHeight, 0f);
    }

    public void ResizeCollider()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        // Only the size follows the widget; the collider's centre stays where it was, whereas NGUI
        // also moves the centre onto the widget's rectangle.
        if (box != null) box.size = new Vector3(mWidth, mHeight, box.size.z);
    }

    // Nothing is drawn, so there is no geometry to rebuild.
    public void SetDirty()
    {
    }

    // Whole-pixel position and unit scale; sprites and textures also take their art's size.
    public virtual void MakePixelPerfect()
    {
        Vector3 pos = transform.localPosition, scale = transform.localScale;
        transform.localPosition = new Vector3((float)Math.Round(pos.x), (float)Math.Round(pos.y), (float)Math.Round(pos.z));
        transform.localScale = new Vector3(Math.Sign(scale.x) < 0 ? -1f : 1f, Math.Sign(scale.y) < 0 ? -1f : 1f, 1f);
    }
}

public abstract class UIBasicSprite : UIWidget
{
    [SerializeField] protected float mFillAmount = 1f;

    public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UISpriteData
{
    public string name;
    public int x, y, width, height;
    public int borderLeft, borderRight, borderTop, borderBottom;
}

// A replacement atlas answers in this one's place.
public class UIAtlas : MonoBehaviour
{
    [SerializeField] Material material;
    [SerializeField] List<UISpriteData> mSprites = new List<UISpriteData>();
    [SerializeField] UIAtlas mReplacement;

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

    public UIAtlas replacement { get { return mReplacement; } set { mReplacement = value == this ? null : value; } }

    public UISpriteData GetSprite(string name) => string.IsNullOrEmpty(name) ? null : spriteList.Find(sd => sd != null && sd.name == name);
}

public class UIFont : MonoBehaviour
{
}

public class UISprite : UIBasicSprite
{
    [SerializeField] UIAtlas mAtlas;
    [SerializeField] string mSpriteName;

    public UIAtlas atlas { get { return mAtlas; } set { mAtlas = value; } }
    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }

    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        UISpriteData sd = mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
        if (sd == null) return;
        width = sd.width;
        height = sd.height;
    }
}

public class UITexture : UIBasicSprite
{
    public override Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
    public override Material material { get { return mMaterial; } set { mMaterial = value; } }

    public override void MakePixelPerfect()
    {
        base.MakePixelPerfect();
        if (mTexture == null) return;
        width = mTexture.width;
        height = mTexture.height;
    }
}

public class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ClampContent, ResizeFreely, ResizeHeight }

    [SerializeField] string mText = "";
    [SerializeField] int mFontSize = 16;
    [SerializeField] Color mGradientTop = new Color(1f, 1f, 1f, 1f);
    [SerializeField] Color mGradientBottom = new Color(0.7f, 0.7f, 0.7f, 1f);
    [SerializeField] bool mEncoding = true;
    [SerializeField] Overflow mOverflow = Overflow.ShrinkContent;
    [SerializeField] int mMaxLineCount;

    public string text { get { return mText; } set { mText = value ?? ""; } }
    public int fontSize { get { return mFontSize; } set { mFontSize = value; } }
    public Color gradientTop { get { return mGradientTop; } set { mGradientTop = value; } }
    public Color gradientBottom { get { return mGradientBottom; } set { mGradientBottom = value; } }
    public bool supportEncoding { get { return mEncoding; } set { mEncoding = value; } }
    public Overflow overflowMethod { get { return mOverflow; } set { mOverflow = value; } }
    public bool multiLine { get { return mMaxLineCount != 1; } set { mMaxLineCount = value ? 0 : 1; } }
    public int maxLineCount { get { return mMaxLineCount; } set { mMaxLineCount = Math.Max(0, value); } }
}

public class UIPanel : UIRect
{
    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth;
    [SerializeField] Vector2 mClipOffset;
    [SerializeField] Vector4 mClipRange; // clipping centre x, y and size z (width), w (height), before the offset

    public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
    public int depth { get { return mDepth; } set { mDepth = value; } }
    public Vector2 clipOffset { get { return mClipOffset; } set { mClipOffset = value; } }
    public Vector4 baseClipRegion { get { return mClipRange; } set { mClipRange = value; } }
    /// <summary>
    /// The stored range is always returned, shifted by the offset, whatever the panel's clipping;
    /// NGUI gives a panel that does not clip a view-sized region at its origin.
    /// </summary>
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

// Drives the alpha of the widget or panel on its object from an animated field.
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
