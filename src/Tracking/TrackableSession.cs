/*
 * Emits start and end analytics events for a named session through Log.TrackEvent and Log.TrackGA.
 * Start and End must come in pairs: a Start while running and an End while stopped are both
 * ignored. With trackNth, each session gets a number from a per-user counter kept in PlayerPrefs,
 * and End reports that number along with the elapsed seconds.
 */
using System;
using UnityEngine;
//
/// TrackableSession represents a logical session (or game) for analytics, separate from a player's game session.
//
namespace Tracking
{
	public class TrackableSession
	{
		public TrackableSession(string id)
		{
			this.id = id;
			started = false;
		}

		public bool HasStarted
		{
			get { return started; }
		}

		public void Start(string userId, DateTime time, bool trackNth=false)
		{
			if (started)
			{
				return;
			}

			started = true;

			if (trackNth)
			{
				string key = GetPrefKey(userId);
				// A missing key reads as -1, so the first tracked session is numbered 0. A stored
				// 4 becomes 5, which is written back below.
				nth = PlayerPrefs.GetInt(key, -1) + 1;

				Plist properties = new Plist();
				properties["nth"] = nth;
				Log.TrackEvent("SessionStart" + id, properties);
				Log.TrackGA("SessionStart:" + id + ":" + nth);

				PlayerPrefs.SetInt(key, nth);
			}
			else
			{
				// -1 means no number was taken, so End chooses the event names without the number.
				nth = -1;
				Log.TrackEvent("SessionStart" + id);
				Log.TrackGA("SessionStart:" + id);

			}

			startTime = time;
		}

		public void End(DateTime time)
		{
			if (!started)
			{
				return;
			}

			started = false;

			// Duration is measured against the time given to Start, so both calls need times from
			// the same clock.
			TimeSpan span = time - startTime;
			float duration = (float)span.TotalSeconds;

			if (nth != -1)
			{
				Plist properties = new Plist();
				properties["nth"] = nth;
				properties["duration"] = duration;
				Log.TrackEvent("SessionEnd" + id, properties);
				Log.TrackGA("SessionEnd:" + id + ":" + nth, duration);
			}
			else
			{
				Plist properties = new Plist();
				properties["duration"] = duration;
				Log.TrackEvent("SessionEnd" + id, properties);
				Log.TrackGA("SessionEnd:" + id, duration);
			}
		}

		private string GetPrefKey(string userId)
		{
			return "Tracking.TrackableSession. " + userId + "." + id;
		}

		private readonly string id;
		private bool started;
		private int nth;
		private DateTime startTime;
	}
}
