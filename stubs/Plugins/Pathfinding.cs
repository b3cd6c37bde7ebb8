// Stands in for the A* Pathfinding Project: there is no graph, so every path runs straight from start to goal,
// answered in AstarPath's next Update.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public struct NNInfo
    {
        public Vector3 clampedPosition;
    }

    public abstract class Path
    {
        public List<Vector3> vectorPath = new List<Vector3>();
        public OnPathDelegate callback;

        public bool error { get; private set; }
        public string errorLog { get; private set; } = "";

        public float GetTotalLength()
        {
            float total = 0f;
            for (int i = 1; i < vectorPath.Count; i++) total += Vector3.Distance(vectorPath[i - 1], vectorPath[i]);
            return total;
        }

        internal void Fail(string message)
        {
            error = true;
            errorLog += message;
        }

        internal abstract void Calculate();

        internal void ReturnPath()
        {
            if (callback != null) callback(this);
        }
    }

    public class ABPath : Path
    {
        public Vector3 startPoint;
        public Vector3 endPoint;

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null) => new ABPath { startPoint = start, endPoint = end, callback = callback };

        internal override void Calculate() { vectorPath = new List<Vector3> { startPoint, endPoint }; }
    }

    public static class AstarMath
    {
        // The point of the segment lineStart-lineEnd nearest to point.
        public static Vector3 NearestPointStrict(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
        {
            Vector3 line = lineEnd - lineStart, rel = point - lineStart;
            float lengthSq = line.sqrMagnitude;
            if (lengthSq == 0f) return lineStart;
            return lineStart + line * Math.Clamp((rel.x * line.x + rel.y * line.y + rel.z * line.z) / lengthSq, 0f, 1f);
        }
    }

    public interface IPathModifier
    {
        void Apply(Path p);
    }

    public abstract class PathModifier : IPathModifier
    {
        public abstract void Apply(Path p);
    }

    // A straight path has no corners to pull tight or smooth: the modifiers only drop repeated points.
    public abstract class MonoModifier : MonoBehaviour, IPathModifier
    {
        public virtual void Apply(Path p)
        {
            for (int i = p.vectorPath.Count - 1; i > 0; i--)
                if (p.vectorPath[i] == p.vectorPath[i - 1]) p.vectorPath.RemoveAt(i);
        }
    }

    // Pins the path's ends to the requested points (with no graph, those points are the nodes).
    [Serializable]
    public class StartEndModifier : PathModifier
    {
        public enum Exactness { SnapToNode, Original, Interpolate, ClosestOnNode }

        public Exactness exactEndPoint = Exactness.ClosestOnNode;
        public bool useGraphRaycasting;

        public override void Apply(Path p)
        {
            ABPath ab = p as ABPath;
            if (ab == null || p.vectorPath.Count == 0) return;
            p.vectorPath[0] = ab.startPoint;
            p.vectorPath[p.vectorPath.Count - 1] = ab.endPoint;
        }
    }

    public class FunnelModifier : MonoModifier
    {
    }

    public class SimpleSmoothModifier : MonoModifier
    {
    }
}

namespace Pathfinding.RVO
{
}

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;
    readonly List<Pathfinding.Path> mQueue = new List<Pathfinding.Path>();

    void Awake() { active = this; }
    void OnDestroy() { if (active == this) active = null; }

    // The path is answered later, never within this call; with no AstarPath in the scene it fails at once.
    public static void StartPath(Pathfinding.Path p, bool pushToFront = false)
    {
        if (active == null)
        {
            p.Fail("There is no AstarPath object in the scene");
            Debug.LogError(p.errorLog);
            p.ReturnPath();
        }
        else active.mQueue.Insert(pushToFront ? 0 : active.mQueue.Count, p);
    }

    void Update()
    {
        Pathfinding.Path[] paths = mQueue.ToArray();
        mQueue.Clear();
        foreach (Pathfinding.Path p in paths)
        {
            p.Calculate();
            p.ReturnPath();
        }
    }

    // Everywhere is walkable, so the nearest point is the position itself.
    public Pathfinding.NNInfo GetNearest(Vector3 position) => new Pathfinding.NNInfo { clampedPosition = position };
}
