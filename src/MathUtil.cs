using System;
using UnityEngine;

public static class MathUtil
{
	/// <summary>
	/// Intersects the ray with the horizontal plane through point. False when the ray runs
	/// parallel to the plane or points away from it; hit.point is then left unset.
	/// </summary>
	public static bool RayCastPlane(Ray ray, Vector3 point, out RaycastHit hit)
	{
		hit = new RaycastHit();
		Vector3 origin = ray.origin;
		Vector3 direction = ray.GetPoint(1f) - origin;
		if (Math.Abs(direction.y) < 1e-6f)
		{
			return false;
		}
		float distance = (point.y - origin.y) / direction.y;
		if (distance < 0f)
		{
			return false;
		}
		hit.point = ray.GetPoint(distance);
		return true;
	}

	/// <summary>
	/// Angle in degrees from one vector to the other, positive counter-clockwise, in (-180, 180].
	/// </summary>
	public static float SignedAngle2D(Vector2 from, Vector2 to)
	{
		double cross = from.x * to.y - from.y * to.x;
		double dot = from.x * to.x + from.y * to.y;
		return (float)(Math.Atan2(cross, dot) * 180.0 / Math.PI);
	}
}
