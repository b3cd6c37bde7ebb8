// Stands in for iTween (MoveTo, ShakePosition, easing) and iTweenEvent from its visual editor.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        easeInOutQuad,
        easeInOutSine,
        EasingFunction // no ease of its own: callers read it as "use the default"; eases linearly
    }

    bool mShake;
    bool mLocal;
    Vector3 mFrom, mTo, mAmount;
    float mTime, mDelay, mElapsed;
    EaseType mEase = EaseType.easeInOutQuad;

    public static void MoveTo(GameObject target, Vector3 position, float time)
    {
        iTween tw = target.AddComponent<iTween>();
        tw.mFrom = target.transform.position;
        tw.mTo = position;
        tw.mTime = time;
    }

    // Args: "amount" (Vector3) or "x"/"y"/"z", "time" (default 1 s), "delay", "islocal". The object shakes
    // by up to amount, less as time runs out, and then rests where it started.
    public static void ShakePosition(GameObject target, Hashtable args)
    {
        iTween tw = target.AddComponent<iTween>();
        tw.mShake = true;
        tw.mLocal = args.ContainsKey("islocal") && (bool)args["islocal"];
        tw.mAmount = args.ContainsKey("amount") ? (Vector3)args["amount"] : new Vector3(Number(args, "x", 0f), Number(args, "y", 0f), Number(args, "z", 0f));
        tw.mTime = Number(args, "time", 1f);
        tw.mDelay = Number(args, "delay", 0f);
        tw.mFrom = tw.mLocal ? target.transform.localPosition : target.transform.position;
    }

    static float Number(Hashtable args, string key, float fallback)
    {
        return args.ContainsKey(key) ? Convert.ToSingle(args[key]) : fallback;
    }

    void Update()
    {
        float dt = Time.deltaTime;
        if (mDelay > 0f)
        {
            mDelay -= dt;
            return;
        }
        mElapsed += dt;
        float p = mTime > 0f ? Math.Min(1f, mElapsed / mTime) : 1f;
        if (mShake)
        {
            float left = 1f - p;
            Vector3 pos = mFrom + new Vector3(Random.Range(-mAmount.x, mAmount.x) * left, Random.Range(-mAmount.y, mAmount.y) * left, Random.Range(-mAmount.z, mAmount.z) * left);
            if (mLocal) transform.localPosition = pos;
            else transform.position = pos;
        }
        else
        {
            transform.position = GetEasingFunction(mFrom, mTo, p, mEase);
        }
        if (p >= 1f) Destroy(this);
    }

    // value is clamped to 0..1, so past the end the result stays at end.
    public static Vector3 GetEasingFunction(Vector3 start, Vector3 end, float value, EaseType ease)
    {
        return start + (end - start) * Ease(value, ease);
    }

    public static float GetEasingFunction(float start, float end, float value, EaseType ease)
    {
        return start + (end - start) * Ease(value, ease);
    }

    static float Ease(float t, EaseType ease)
    {
        t = Math.Clamp(t, 0f, 1f);
        switch (ease)
        {
            case EaseType.easeInOutQuad:
                return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
            case EaseType.easeInOutSine:
                return (1f - (float)Math.Cos(Math.PI * t)) * 0.5f;
            default:
                return t;
        }
    }
}

// A named tween kept on an object: type "MoveTo" (Values "position", "time") or "ShakePosition" (Values as its args).
public class iTweenEvent : MonoBehaviour
{
    public string tweenName = "";
    public string type = "MoveTo";
    public Dictionary<string, object> Values { get; set; } = new Dictionary<string, object>();

    public static iTweenEvent GetEvent(GameObject obj, string tweenName)
    {
        if (obj == null) return null;
        foreach (iTweenEvent e in obj.GetComponents<iTweenEvent>())
            if (e.tweenName == tweenName) return e;
        return null;
    }

    public void Play()
    {
        Hashtable args = new Hashtable();
        foreach (KeyValuePair<string, object> pair in Values) args[pair.Key] = pair.Value;
        switch (type)
        {
            case "MoveTo":
                iTween.MoveTo(gameObject, (Vector3)args["position"], args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f);
                break;
            case "ShakePosition":
                iTween.ShakePosition(gameObject, args);
                break;
            default:
                Debug.LogError("iTweenEvent " + tweenName + ": unknown tween type " + type);
                break;
        }
    }
}
