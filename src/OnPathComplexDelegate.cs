/*
 * Delegate that receives a path, a rotation, a force-rotation flag and a ray.
 */
using UnityEngine;

public delegate void OnPathComplexDelegate(Pathfinding.Path path, Vector3 rotation, bool forceRotation, Ray ray);
