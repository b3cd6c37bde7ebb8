// Declarations of the members that src/ calls on this outside library, as the callers use them. Every body here is a placeholder: a stand-in in stubs/ must give each one working behaviour (see shared/PLAN.md); none may be left as a placeholder.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// ---------------- iTween (global namespace) + iTweenEvent (iTween Visual Editor)
public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        easeInOutQuad,
        easeInOutSine,
        EasingFunction
    }

    public static void MoveTo(GameObject target, Vector3 position, float time)
    {
    }

    public static void ShakePosition(GameObject target, Hashtable args)
    {
    }

    public static Vector3 GetEasingFunction(Vector3 start, Vector3 end, float value, EaseType ease) => default;
    public static float GetEasingFunction(float start, float end, float value, EaseType ease) => 0;
}

public class iTweenEvent : MonoBehaviour
{
    public Dictionary<string, object> Values { get; set; }

    public static iTweenEvent GetEvent(GameObject obj, string tweenName) => null;
    public void Play()
    {
    }
}

// ---------------- CinemaDirector (Cinema Suite)
namespace CinemaDirector
{
    public enum CutsceneItemGenre
    {
        ActorItem,
        GlobalGenericAction,
        AnyItem,
        UIItem,
        SpecialisedItem
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class CutsceneItemAttribute : Attribute
    {
        public CutsceneItemAttribute(string category, string label, params CutsceneItemGenre[] genres)
        {
        }
    }
}

// ---------------- A* Pathfinding Project
namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);
    public struct NNInfo
    {
        public Vector3 clampedPosition;
    }

    public abstract class Path
    {
        public List<Vector3> vectorPath;
        public bool error => false;
        public string errorLog => null;

        public float GetTotalLength() => 0;
    }

    public class ABPath : Path
    {
        public Vector3 startPoint;
        public Vector3 endPoint;
        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null) => null;
    }

    public static class AstarMath
    {
        public static Vector3 NearestPointStrict(Vector3 lineStart, Vector3 lineEnd, Vector3 point) => default;
    }

    public interface IPathModifier
    {
        void Apply(Path p);
    }

    public abstract class PathModifier : IPathModifier
    {
        public abstract void Apply(Path p);
    }

    public abstract class MonoModifier : MonoBehaviour, IPathModifier
    {
        public abstract void Apply(Path p);
    }

    [Serializable]
    public class StartEndModifier : PathModifier
    {
        public enum Exactness
        {
            ClosestOnNode
        }

        public Exactness exactEndPoint;
        public bool useGraphRaycasting;
        public override void Apply(Path p)
        {
        }
    }

    public class FunnelModifier : MonoModifier
    {
        public override void Apply(Path p)
        {
        }
    }

    public class SimpleSmoothModifier : MonoModifier
    {
        public override void Apply(Path p)
        {
        }
    }
}

namespace Pathfinding.RVO
{
}

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;
    public static void StartPath(Pathfinding.Path p, bool pushToFront = false)
    {
    }

    public Pathfinding.NNInfo GetNearest(Vector3 position) => default;
}

// ---------------- TeamUtility InputManager
namespace TeamUtility.IO
{
}

// ---------------- Prime31 (IAP combo + Google IAB)
namespace Prime31
{
    public class IAPProduct
    {
        public string productId;
        public string title;
        public string price;
    }

    public static class IAP
    {
        public static void init(string androidPublicKey)
        {
        }

        public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
        {
        }

        public static void purchaseConsumableProduct(string productId, Action<bool, string> completionHandler)
        {
        }

        public static void purchaseNonconsumableProduct(string productId, Action<bool, string> completionHandler)
        {
        }
    }
}

public static class GoogleIAB
{
    public static void unbindService()
    {
    }
}

public class GoogleIABManager : MonoBehaviour
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;
}

// ---------------- Segment analytics (analytics-unity / Analytics.NET)
namespace Segment.Model
{
    public class Dict : Dictionary<string, object>
    {
    }

    public class Traits : Dict
    {
    }

    public class Properties : Dict
    {
    }

    public class Options
    {
        public Options SetAnonymousId(string anonymousId) => this;
    }

    public abstract class BaseAction
    {
        public string Type { get; set; }
        public string UserId { get; set; }
    }

    public class Track : BaseAction
    {
    }
}

namespace Segment.Logger
{
    public enum Level
    {
        Debug,
        Info,
        Warning,
        Error
    }
}

namespace Segment
{
    using Segment.Model;

    public delegate void FailedHandler(BaseAction action, Exception e);
    public class Config
    {
        public Config()
        {
        }

        public Config SetAsync(bool async) => this;
    }

    public class Client
    {
        public event FailedHandler Failed;
        public void Identify(string userId, IDictionary<string, object> traits)
        {
        }

        public void Track(string userId, string eventName, IDictionary<string, object> properties, Options options)
        {
        }

        public void Alias(string previousId, string userId)
        {
        }
    }

    public static class Analytics
    {
        public static Client Client => null;
        public static UnityEngine.MonoBehaviour MonoBehaviour { get; set; }

        public static void Initialize(string writeKey, Config config)
        {
        }
    }
}

// ---------------- SimpleJSON
namespace SimpleJSON
{
    public class JSONNode
    {
        public virtual void Add(string aKey, JSONNode aItem)
        {
        }

        public static implicit operator JSONNode(string s) => null;
        public override string ToString() => null;
    }

    public class JSONClass : JSONNode
    {
    }
}

// ---------------- HighlightingSystem (v3, global namespace)
public class HighlightableObject : MonoBehaviour
{
}

// ---------------- DarkTonic Master Audio (global namespace in older versions)
public class MasterAudio : MonoBehaviour
{
    public static MasterAudio Instance => null;
    public static MasterAudio SafeInstance => null;

    public static bool SoundGroupExists(string sType) => false;
    public static void StopAllOfSound(string sType)
    {
    }

    public static void StopSoundGroupOfTransform(Transform sourceTrans, string sType)
    {
    }

    public static void MuteGroup(string sType)
    {
    }

    public static void UnmuteGroup(string sType)
    {
    }

    public static void FadeSoundGroupToVolume(string sType, float newVolume, float fadeTime)
    {
    }

    public static void ChangeVariationVolume(string sType, bool changeAllVariations, string variationName, float volume)
    {
    }

    public static void ChangeVariationPitch(string sType, bool changeAllVariations, string variationName, float pitch)
    {
    }

    public static IEnumerator PlaySoundAtTransformAtTimeAndWaitUntilFinished(string sType, float unknownTime, Transform sourceTrans, float volumePercentage, float? pitch = null, float delaySoundTime = 0f, string variationName = null) => null;
}