using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A basic class that maintains a fixed-length keyframe trail based 
/// on distance and time.
/// </summary>
public abstract class TrailRecorder<T> : MonoBehaviour
{
	private struct Keyframe
	{
		public T Value;
		public float Distance;
		public float Time;
	}

	/// <summary>
	/// Sorts in ascending Time order. Binary search depends on keyframes already being in this
	/// order.
	/// </summary>
	private class KeyframeTimeComparer : IComparer<Keyframe>
	{
		public int Compare(Keyframe a, Keyframe b)
		{
			if (b.Time < a.Time)
			{
				return 1;
			}
			else if (b.Time > a.Time)
			{
				return -1;
			}
			return 0;
		}
	}

	private class KeyframeDistanceComparer : IComparer<Keyframe>
	{
		public int Compare(Keyframe a, Keyframe b)
		{
			if (b.Distance < a.Distance)
			{
				return 1;
			}
			else if (b.Distance > a.Distance)
			{
				return -1;
			}
			return 0;
		}
	}

	[SerializeField]
	private float minRecordDistance = 15.0f;
	[SerializeField]
	private int maxKeyframes = 30;
	private List<Keyframe> keyframes;
	/// <summary>
	/// A single reused probe for BinarySearch. Only the field being compared is set.
	/// </summary>
	private Keyframe searchKf;
	private KeyframeTimeComparer keyframeTimeComparer;
	private KeyframeDistanceComparer keyframeDistanceComparer;

	void Awake()
	{
		keyframes = new List<Keyframe>();
		searchKf = new Keyframe();
		keyframeTimeComparer = new KeyframeTimeComparer();
		keyframeDistanceComparer = new KeyframeDistanceComparer();
	}

	private bool StartedRecording
	{
		get
		{
			return keyframes.Count > 0;
		}
	}

	/// <summary>
	/// Gets the last recorded time value.
	/// </summary>
	public float LastRecordedTime
	{
		get
		{
			// Returns 0 when empty, which looks the same as a keyframe recorded at time 0.
			if (!StartedRecording)
			{
				return 0;
			}
			return keyframes[keyframes.Count - 1].Time;
		}
	}


	/// <summary>
	/// Gets the last recorded distance value.
	/// </summary>
	public float LastRecordedDistance
	{
		get
		{
			if (!StartedRecording)
			{
				return 0;
			}
			return keyframes[keyframes.Count - 1].Distance;
		}
	}

	void Start()
	{
		StartCoroutine(UpdatePointsCoroutine());
	}

	private IEnumerator UpdatePointsCoroutine()
	{
		T last = GetCurrentValue();
		float distTravelledSinceLastUpdate = 0;
		float currentTime = 0;
		float totalDist = 0;
		while (true)
		{
			T curr = GetCurrentValue();
			// Measured from the last recorded value, not the last frame. For example, moving 10
			// per frame with a minimum of 15 records on the second frame, adding 20 to totalDist.
			distTravelledSinceLastUpdate = CalculateDistance(curr, last);
			// Runs at most once per frame, because the distance is zeroed inside the loop.
			while (distTravelledSinceLastUpdate > minRecordDistance)
			{
				last = curr;
				totalDist += distTravelledSinceLastUpdate;
				distTravelledSinceLastUpdate = 0;
				Keyframe kf = PopKeyframe();
				// Time and total distance only ever grow, so appending keeps the list sorted by
				// both for the binary searches.
				PushKeyframe(kf, last, totalDist, currentTime);
			}

			yield return null;
			// The clock starts at 0 when the coroutine starts and advances after the yield, so
			// values recorded on the first frame get time 0.
			currentTime += Time.smoothDeltaTime;
		}
	}

	private Keyframe PopKeyframe()
	{
		// Once the list is full, the oldest keyframe is removed and reused, which holds the trail
		// at maxKeyframes entries.
		if (keyframes.Count >= maxKeyframes)
		{
			Keyframe ret = keyframes[0];
			keyframes.RemoveAt(0);
			return ret;
		}
		return new Keyframe();
	}

	private void PushKeyframe(Keyframe kf, T newValue, float distance, float time)
	{
		kf.Value = newValue;
		kf.Distance = distance;
		kf.Time = time;
		keyframes.Add(kf);
	}

	private int GetKeyframeIndexAtTime(float time)
	{
		if (!StartedRecording)
		{
			return -1;
		}
		searchKf.Time = time;
		int index = keyframes.BinarySearch(searchKf, keyframeTimeComparer);
		if (index < 0)
		{
			// A missed search yields the complement of the first larger entry. Callers clamp 0 and
			// Count to the ends and interpolate between index-1 and index otherwise. An exact hit
			// interpolates with fraction 1.
			index = ~index;
		}
		return index;
	}

	private int GetKeyframeIndexAtDistance(float distance)
	{
		if (!StartedRecording)
		{
			return -1;
		}
		searchKf.Distance = distance;
		int index = keyframes.BinarySearch(searchKf, keyframeDistanceComparer);
		if (index < 0)
		{
			index = ~index;
		}
		return index;
	}

	public T GetValueAtTime(float time)
	{
		int index = GetKeyframeIndexAtTime(time);
		if (index < 0)
		{
			return default(T);
		} 
		T ret;
		if (index == 0)
		{
			ret = keyframes[0].Value;
		}
		else if (index >= keyframes.Count)
		{
			ret = keyframes[keyframes.Count - 1].Value;
		}
		else
		{
			Keyframe a = keyframes[index - 1];
			Keyframe b = keyframes[index];
			// The fraction runs from 0 at a to 1 at b. For example, time 1.5 between keys at 1 and
			// 2 gives 0.5.
			float lerpDist = Mathf.Abs(time - a.Time) / Mathf.Abs(b.Time - a.Time);
			ret = LerpPercentage(a.Value, b.Value, lerpDist);
		}
		return ret;
	}

	public float GetTimeAtDistance(float distance)
	{
		int index = GetKeyframeIndexAtDistance(distance);
		if (index < 0)
		{
			return 0.0f;
		} 
		float ret;
		if (index == 0)
		{
			ret = keyframes[0].Time;
		}
		else if (index >= keyframes.Count)
		{
			ret = keyframes[keyframes.Count - 1].Time;
		}
		else
		{
			Keyframe a = keyframes[index - 1];
			Keyframe b = keyframes[index];
			// Distances are cumulative totals, so the fraction is taken along the total distance
			// travelled, not along the segment between the two values.
			float lerpDist = Mathf.Abs(distance - a.Distance) / Mathf.Abs(b.Distance - a.Distance);
			ret = Mathf.Lerp(a.Time, b.Time, lerpDist);
		}
		return ret;
	}

	public T GetValueAtDistance(float distance)
	{
		int index = GetKeyframeIndexAtDistance(distance);
		if (index < 0)
		{
			return default(T);
		} 
		T ret;
		if (index == 0)
		{
			ret = keyframes[0].Value;
		}
		else if (index >= keyframes.Count)
		{
			ret = keyframes[keyframes.Count - 1].Value;
		}
		else
		{
			Keyframe a = keyframes[index - 1];
			Keyframe b = keyframes[index];
			float lerpDist = Mathf.Abs(distance - a.Distance) / Mathf.Abs(b.Distance - a.Distance);
			ret = LerpPercentage(a.Value, b.Value, lerpDist);
		}
		return ret;
	}

	public float GetDistanceAtTime(float time)
	{
		int index = GetKeyframeIndexAtTime(time);
		if (index < 0)
		{
			return 0.0f;
		} 
		float ret;
		if (index == 0)
		{
			ret = keyframes[0].Distance;
		}
		else if (index >= keyframes.Count)
		{
			ret = keyframes[keyframes.Count - 1].Distance;
		}
		else
		{
			Keyframe a = keyframes[index - 1];
			Keyframe b = keyframes[index];
			float lerpDist = Mathf.Abs(time - a.Time) / Mathf.Abs(b.Time - a.Time);
			ret = Mathf.Lerp(a.Distance, b.Distance, lerpDist);
		}
		return ret;
	}

	/// <summary>
	/// Gets the current value to record.
	/// </summary>
	/// <returns>The current value.</returns>
	protected abstract T GetCurrentValue();

	/// <summary>
	/// Calculates the distance between two given values.
	/// </summary>
	/// <returns>The distance.</returns>
	/// <param name="a">The a value.</param>
	/// <param name="b">The b value.</param>
	protected abstract float CalculateDistance(T a, T b);	

	/// <summary>
	/// Finds a value between a and b given a percentage.
	/// </summary>
	/// <returns>The value between the values a and b.</returns>
	/// <param name="a">The a value.</param>
	/// <param name="b">The b value.</param>
	/// <param name="percentage">A value between 0-1, where 0 is at a, 1 is at b, etc.</param>
	protected abstract T LerpPercentage(T a, T b, float percentage);	

	/// <summary>
	/// Finds a value between a and b given a distance from a.
	/// </summary>
	/// <returns>The value between the values a and b.</returns>
	/// <param name="a">The a value.</param>
	/// <param name="b">The b value.</param>
	/// <param name="distance">A value equal or within the distance between a and b.</param>
	protected abstract T LerpDistance(T a, T b, float distance);	
}
