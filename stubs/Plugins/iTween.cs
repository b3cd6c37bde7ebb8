// Stands in for iTween (MoveTo, ShakePosition, easing) and iTweenEvent from its visual editor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

// Each running tween is an iTween component on its object, removed when done.
public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        easeInOutQuad,
        easeInOutSine,
        EasingFunction // callers' "use the default"; eases linearly
    }

    bool mShake, mLocal;
    Vector3 mFrom, mTo, mAmount;
    float mTime, mDelay, mElapsed;

    public static void MoveTo(GameObject target, Vector3 position, float time)
    {
        MoveTo(target, new Hashtable { ["position"] = position, ["time"] = time });
    }

    // Args "position", "time" (default 1 s), "islocal" (the position is in the parent's space).
    internal static void MoveTo(GameObject target, IDictionary args)
    {
        iTween tw = target.AddComponent<iTween>();
        tw.mLocal = args.Contains("islocal") && (bool)args["islocal"];
        tw.mFrom = tw.mLocal ? target.transform.localPosition : target.transform.position;
        tw.mTo = (Vector3)args["position"];
        tw.mTime = Number(args, "time", 1f);
    }

    // Args "amount" (Vector3) or "x"/"y"/"z", "time" (default 1 s), "delay", "islocal": the object shakes by up
    // to amount, less as time runs out, and then rests where it started.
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

    internal static float Number(IDictionary args, string key, float fallback) => args.Contains(key) ? Convert.ToSingle(args[key]) : fallback;

    void Update()
    {
        if (mDelay > 0f)
        {
            mDelay -= Time.deltaTime;
            return;
        }
        mElapsed += Time.deltaTime;
        float p = mTime > 0f ? Math.Min(1f, mElapsed / mTime) : 1f, left = 1f - p;
        Vector3 pos = mShake
            ? mFrom + new Vector3(Random.Range(-mAmount.x, mAmount.x) * left, Random.Range(-mAmount.y, mAmount.y) * left, Random.Range(-mAmount.z, mAmount.z) * left)
            : GetEasingFunction(mFrom, mTo, p, EaseType.easeInOutQuad);
        if (mLocal) transform.localPosition = pos;
        else transform.position = pos;
        if (p >= 1f) Destroy(this);
    }

    // value is clamped to 0..1, so past the end the result stays at end.
    public static Vector3 GetEasingFunction(Vector3 start, Vector3 end, float value, EaseType ease) => start + (end - start) * Ease(value, ease);

    public static float GetEasingFunction(float start, float end, float value, EaseType ease) => start + (end - start) * Ease(value, ease);

    static float Ease(float t, EaseType ease)
    {
        t = Math.Clamp(t, 0f, 1f);
        if (ease == EaseType.easeInOutQuad) return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
        if (ease == EaseType.easeInOutSine) return (1f - (float)Math.Cos(Math.PI * t)) * 0.5f;
        return t;
    }
}

// A named tween kept on an object, as its visual editor saves it: type "MoveTo" (values "position", "time", "islocal") or
// "ShakePosition" (values as its args). Each value is a key and its text (true/false, a number or x,y,z), read into Values.
public class iTweenEvent : MonoBehaviour
{
    [Serializable]
    public class Value
    {
        public string key;
        public string value;
    }

    public string tweenName = "";
    public string type = "MoveTo";
    public List<Value> values = new List<Value>();
    Dictionary<string, object> parsed;

    public Dictionary<string, object> Values => parsed ??= values.ToDictionary(v => v.key, v => Read(v.value));

    static object Read(string text)
    {
        if (bool.TryParse(text, out bool b)) return b;
        float[] f = text.Split(',').Select(x => float.TryParse(x, NumberStyles.Float, CultureInfo.InvariantCulture, out float n) ? n : float.NaN).ToArray();
        if (f.Length == 1 && !float.IsNaN(f[0])) return f[0];
        if (f.Length == 3 && !f.Any(float.IsNaN)) return new Vector3(f[0], f[1], f[2]);
        return text;
    }

    public static iTweenEvent GetEvent(GameObject obj, string tweenName)
    {
        return obj == null ? null : Array.Find(obj.GetComponents<iTweenEvent>(), e => e.tweenName == tweenName);
    }

    public void Play()
    {
        if (type == "MoveTo") iTween.MoveTo(gameObject, Values);
        else if (type == "ShakePosition") iTween.ShakePosition(gameObject, new Hashtable(Values));
        else Debug.LogError("iTweenEvent " + tweenName + ": unknown tween type " + type);
    }
}
