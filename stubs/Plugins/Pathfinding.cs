// Stands in for the A* Pathfinding Project: no graph, every path runs straight from start to goal, answered on the next frame.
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
        bool mError;
        string mErrorLog = "";

        public bool error => mError;
        public string errorLog => mErrorLog;

        public float GetTotalLength()
        {
            float total = 0f;
            for (int i = 1; i < vectorPath.Count; i++) total += Vector3.Distance(vectorPath[i - 1], vectorPath[i]);
            return total;
        }

        internal void Fail(string message)
        {
            mError = true;
            mErrorLog += message;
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

        public static ABPath Construct(Vector3 start, Vector3 end, OnPathDelegate callback = null)
        {
            return new ABPath { startPoint = start, endPoint = end, callback = callback };
        }

        internal override void Calculate()
        {
            vectorPath = new List<Vector3> { startPoint, endPoint };
        }
    }

    public static class AstarMath
    {
        // The point of the segment lineStart-lineEnd nearest to point.
        public static Vector3 NearestPointStrict(Vector3 lineStart, Vector3 lineEnd, Vector3 point)
        {
            Vector3 line = lineEnd - lineStart;
            float lengthSq = line.x * line.x + line.y * line.y + line.z * line.z;
            if (lengthSq == 0f) return lineStart;
            Vector3 rel = point - lineStart;
            float t = (rel.x * line.x + rel.y * line.y + rel.z * line.z) / lengthSq;
            return lineStart + line * Math.Clamp(t, 0f, 1f);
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

    public abstract class MonoModifier : MonoBehaviour, IPathModifier
    {
        public abstract void Apply(Path p);

        // Drops points that repeat the one before them.
        protected static void RemoveRepeats(Path p)
        {
            for (int i = p.vectorPath.Count - 1; i > 0; i--)
                if (p.vectorPath[i] == p.vectorPath[i - 1]) p.vectorPath.RemoveAt(i);
        }
    }

    // Pins the path's ends to the requested start and end points (with no graph, the nodes are those points).
    [Serializable]
    public class StartEndModifier : PathModifier
    {
        public enum Exactness
        {
            SnapToNode,
            Original,
            Interpolate,
            ClosestOnNode
        }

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

    // A straight path has no corners to pull tight; only repeated points go.
    public class FunnelModifier : MonoModifier
    {
        public override void Apply(Path p)
        {
            RemoveRepeats(p);
        }
    }

    public class SimpleSmoothModifier : MonoModifier
    {
        public override void Apply(Path p)
        {
            RemoveRepeats(p);
        }
    }
}

namespace Pathfinding.RVO
{
}

public class AstarPath : MonoBehaviour
{
    public static AstarPath active;
    readonly List<Pathfinding.Path> mQueue = new List<Pathfinding.Path>();

    void Awake()
    {
        active = this;
    }

    void OnDestroy()
    {
        if (active == this) active = null;
    }

    // Queued paths are calculated and their callbacks called in the next Update, never within this call.
    // With no AstarPath in the scene the path fails at once.
    public static void StartPath(Pathfinding.Path p, bool pushToFront = false)
    {
        if (active == null)
        {
            p.Fail("There is no AstarPath object in the scene");
            Debug.LogError(p.errorLog);
            p.ReturnPath();
            return;
        }
        if (pushToFront) active.mQueue.Insert(0, p);
        else active.mQueue.Add(p);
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
    public Pathfinding.NNInfo GetNearest(Vector3 position)
    {
        return new Pathfinding.NNInfo { clampedPosition = position };
    }
}
