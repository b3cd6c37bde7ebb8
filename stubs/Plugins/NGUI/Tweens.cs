// Stands in for NGUI's tweens (UITweener, TweenAlpha/Position/Scale/Color/Rotation, this project's TweenUVRect), UIPlayTween and TypewriterEffect.
using System;
using System.Collections.Generic;
using UnityEngine;

// The factor runs from 0 to 1 (or back) over duration seconds, starting delay seconds after the first update;
// a Once tween then disables itself and runs onFinished.
public abstract class UITweener : MonoBehaviour
{
    public enum Style { Once, Loop, PingPong }
    public enum TargetType { LocalRotationTargetType }

    public static UITweener current;

    public AnimationCurve animationCurve;
    public Style style = Style.Once;
    public float delay;
    public float duration = 1f;
    public int tweenGroup;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    protected bool mStarted;
    protected float mDelayLeft;
    protected float mFactor;
    protected bool mForward = true;

    public float Duration { get { return duration; } set { duration = value; } }
    public float AccumulatedDelay => delay;
    public float tweenFactor { get { return mFactor; } set { mFactor = Mathf.Clamp01(value); } }
    public AnimationOrTween.Direction direction => mForward ? AnimationOrTween.Direction.Forward : AnimationOrTween.Direction.Reverse;

    protected virtual void Update()
    {
        float dt = RealTime.deltaTime;
        if (!mStarted)
        {
            mStarted = true;
            mDelayLeft = delay;
        }
        if (mDelayLeft > 0f)
        {
            mDelayLeft -= dt;
            if (mDelayLeft > 0f) return;
            dt = -mDelayLeft;
        }
        float step = duration > 0f ? dt / duration : 1f;
        mFactor += mForward ? step : -step;
        if (style == Style.Loop && (mFactor > 1f || mFactor < 0f)) mFactor -= (float)Math.Floor(mFactor);
        else if (style == Style.PingPong && (mFactor > 1f || mFactor < 0f))
        {
            mFactor = mFactor > 1f ? 2f - mFactor : -mFactor;
            mForward = !mForward;
        }
        if (style == Style.Once && (mFactor > 1f || mFactor < 0f)) Finish();
        else Sample(mFactor, false);
    }

    void Finish()
    {
        mFactor = Mathf.Clamp01(mFactor);
        Sample(mFactor, true);
        enabled = false;
        UITweener previous = current;
        current = this;
        try { EventDelegate.Execute(onFinished); }
        finally { current = previous; }
    }

    public void Sample(float factor, bool isFinished)
    {
        float val = Mathf.Clamp01(factor);
        OnUpdate(animationCurve != null ? animationCurve.Evaluate(val) : val, isFinished);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    public void Play() { Play(true); }
    public void PlayForward() { Play(true); }
    public void PlayReverse() { Play(false); }

    // A tween with neither duration nor delay ends at once; others run from the next frame.
    public void Play(bool forward)
    {
        mForward = forward;
        if (duration > 0f || (!mStarted && delay > 0f))
        {
            enabled = true;
            return;
        }
        mStarted = true;
        mFactor = forward ? 1f : 0f;
        Finish();
    }

    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = mForward ? 0f : 1f;
        Sample(mFactor, false);
    }

    // Plays forward from the start, otherwise back towards it.
    public void Toggle() { Play(!(mFactor > 0f)); }

    // Gets or adds the tween on go and starts it from its current value (set by the caller as from), with no
    // onFinished of an earlier start.
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        comp.mStarted = false;
        comp.duration = duration;
        comp.mFactor = 0f;
        comp.mForward = true;
        comp.style = Style.Once;
        comp.onFinished.Clear();
        comp.enabled = true;
        return comp;
    }

    protected static T Started<T>(T comp) where T : UITweener
    {
        if (comp.duration > 0f) return comp;
        comp.Sample(1f, true);
        comp.enabled = false;
        return comp;
    }
}

// The alpha of the widget or panel on this object.
public class TweenAlpha : UITweener
{
    public float from = 1f, to = 1f;

    public float value
    {
        get { UIRect r = GetComponent<UIRect>(); return r != null ? r.alpha : 1f; }
        set { UIRect r = GetComponent<UIRect>(); if (r != null) r.alpha = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha, AnimationCurve curve)
    {
        TweenAlpha comp = Begin<TweenAlpha>(go, duration);
        comp.from = comp.value;
        comp.to = alpha;
        comp.animationCurve = curve;
        return Started(comp);
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from, to;
    public bool dontTweenY; // y stays where it is
    public bool dontTweenZ; // z stays where it is

    public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        Vector3 v = Vector3.Lerp(from, to, factor), now = value;
        if (dontTweenY) v.y = now.y;
        if (dontTweenZ) v.z = now.z;
        value = v;
    }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos, AnimationCurve curve)
    {
        TweenPosition comp = Begin<TweenPosition>(go, duration);
        comp.from = comp.value;
        comp.to = pos;
        comp.animationCurve = curve;
        return Started(comp);
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = new Vector3(1f, 1f, 1f), to = new Vector3(1f, 1f, 1f);

    public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

    protected override void OnUpdate(float factor, bool isFinished) { value = Vector3.Lerp(from, to, factor); }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale comp = Begin<TweenScale>(go, duration);
        comp.from = comp.value;
        comp.to = scale;
        return Started(comp);
    }
}

public class TweenColor : UITweener
{
    public Color from = new Color(1f, 1f, 1f, 1f), to = new Color(1f, 1f, 1f, 1f);

    protected override void OnUpdate(float factor, bool isFinished)
    {
        UIWidget w = GetComponent<UIWidget>();
        if (w != null) w.color = Color.Lerp(from, to, factor);
    }
}

public class TweenRotation : UITweener
{
    public Vector3 from, to;
    public GameObject target; // the object turned; this one when unset
    public TargetType targetType; // its local rotation is what turns

    protected override void OnUpdate(float factor, bool isFinished)
    {
        (target != null ? target.transform : transform).localRotation = Quaternion.Euler(Vector3.Lerp(from, to, factor));
    }
}

// Scrolls a texture's UV offset at xySpeed per second while enabled, scaled per axis by a scroll view's momentum when one is given.
public class TweenUVRect : UITweener
{
    public UIScrollView scrollviewForMomentum;
    public Vector2 xySpeed;
    public Vector2 offset;

    protected override void Update()
    {
        float dt = RealTime.deltaTime;
        Vector3 m = scrollviewForMomentum != null ? scrollviewForMomentum.currentMomentum : new Vector3(1f, 1f, 1f);
        offset = new Vector2(offset.x + xySpeed.x * m.x * dt, offset.y + xySpeed.y * m.y * dt);
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
    }
}

// Plays every tween of its group on the target (and the target's children when asked).
public class UIPlayTween : MonoBehaviour
{
    public GameObject tweenTarget;
    public int tweenGroup;
    public bool includeChildren;
    public bool resetOnPlay;

    public void Play(bool forward)
    {
        GameObject go = tweenTarget != null ? tweenTarget : gameObject;
        foreach (UITweener tw in includeChildren ? go.GetComponentsInChildren<UITweener>() : go.GetComponents<UITweener>())
        {
            if (tw.tweenGroup != tweenGroup) continue;
            if (resetOnPlay) tw.ResetToBeginning();
            tw.Play(forward);
        }
    }
}

// Types the label's text out at charsPerSecond; once all is shown (or End is called) it removes itself.
public class TypewriterEffect : MonoBehaviour
{
    public int charsPerSecond = 20;
    UILabel mLabel;
    string mFullText;
    float mElapsed;
    bool mDone;

    void Update()
    {
        if (mDone || !Capture()) return;
        mElapsed += RealTime.deltaTime;
        int shown = (int)Math.Min(mFullText.Length, Math.Floor(mElapsed * charsPerSecond));
        if (shown >= mFullText.Length) End();
        else mLabel.text = mFullText.Substring(0, shown);
    }

    bool Capture()
    {
        if (mFullText != null) return true;
        mLabel = GetComponent<UILabel>();
        if (mLabel != null) mFullText = mLabel.text;
        return mLabel != null;
    }

    public void End()
    {
        if (mDone) return;
        mDone = true;
        if (Capture()) mLabel.text = mFullText;
        Destroy(this);
    }
}
