using System;
using UnityEngine;
//
/// An analytics timer for tracking elapsed time on a per-session basis. For example, it can be used to track time spent per player per room session outside the lobby - even if the game is restarted multiple times within that session.
//
namespace Tracking
{
	public class TrackableTimer
	{
		public TrackableTimer(string id)
		{
			this.id = id;
		}

		public void Start(string userId, DateTime time)
		{
			if (started)
			{
				return;
			}

			this.userId = userId;
			// Resumes from the total saved by earlier runs, so elapsed time keeps adding up across
			// restarts.
			duration = PlayerPrefs.GetFloat(GetPrefKey(), 0.0f);
			started = true;
			startTime = time;
		}

		public void Pause(DateTime time)
		{
			if (!started)
			{
				return;
			}

			// Saves the running total so that a restart resumes from it.
			AddDuration(time);
			startTime = time;
		}

		public float End(DateTime time)
		{
			if (!started)
			{
				// -1 means the timer was never started.
				return -1.0f;
			}

			AddDuration(time);

			float finalDuration = duration;

			Reset();

			return finalDuration;
		}

		private void AddDuration(DateTime time)
		{
			duration += (float)(time - startTime).TotalSeconds;
			PlayerPrefs.SetFloat(GetPrefKey(), duration);
		}

		private void Reset()
		{
			started = false;
			duration = 0.0f;
			PlayerPrefs.SetFloat(GetPrefKey(), duration);
		}

		private string GetPrefKey()
		{
			return "Tracking.TrackableTimer. " + userId + "." + id;
		}

		private readonly string id;
		private string userId;
		private bool started;
		private float duration;
		private DateTime startTime;
	}
}
