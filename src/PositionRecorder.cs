/*
 * Records local position as a trail using straight-line distance and linear interpolation;
 * LerpDistance moves the given distance along the direction from a to b.
 */
using UnityEngine;

public class PositionRecorder : TrailRecorder<Vector3>
{
	protected override Vector3 GetCurrentValue()
	{
		return transform.localPosition;
	}

	protected override float CalculateDistance(Vector3 a, Vector3 b)
	{
		return Vector3.Distance(a, b);
	}

	protected override Vector3 LerpPercentage(Vector3 a, Vector3 b, float percentage)
	{
		return a + (b - a) * percentage;
	}

	protected override Vector3 LerpDistance(Vector3 a, Vector3 b, float distance)
	{
		return a + (b - a).normalized * distance;
	}
}
