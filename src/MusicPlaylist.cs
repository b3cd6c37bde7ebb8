using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A list of music tracks that the MusicManager plays while at least one of its conditions is met.
/// Conditions on the same object call Play and Stop; the playlist takes the highest priority and the
/// latest trigger time of the conditions currently met.
/// </summary>
public class MusicPlaylist : MonoBehaviour {

	public enum MusicStreamType {
		None,					// loaded from Resources
		Stream,					// music bundle, downloaded when the track starts
		PreloadOnTransition		// music bundle, cached during the level transition
	}

	public enum MusicTransitionFadeType {
		Sync,					// previous track fades out while this one fades in
		Sequential				// previous track fades out first
	}

	[System.Serializable]
	public class MusicTrack {
		public string id = string.Empty;
		public string resourcesPath = string.Empty;
		public bool loop;
		public float volume = 1f;
		public float fadeInTime = 1f;
		public float fadeOutPreviousTime = 1f;
		public MusicTransitionFadeType fadeType = MusicTransitionFadeType.Sync;
		public MusicStreamType streamType = MusicStreamType.None;
	}

	public List<MusicTrack> tracks = new List<MusicTrack>();
	public bool shuffle;
	/// <summary>
	/// When set, the list starts over after its last track; otherwise GetNextTrack runs out.
	/// </summary>
	public bool repeat = true;
	public bool pausePreviousPlaylist;
	public bool waitForTransitionToComplete = true;
	public int maxTimeBetweenTracks;

	private List<MusicCondition> metConditions = new List<MusicCondition>();
	private List<MusicTrack> order = new List<MusicTrack>();
	private int nextIndex;

	public int Priority {
		get {
			int priority = 0;
			for (int i = 0; i < metConditions.Count; i++) {
				priority = (i == 0) ? metConditions[i].priority : Mathf.Max(priority, metConditions[i].priority);
			}
			return priority;
		}
	}

	public float TimeTriggered {
		get {
			float time = 0f;
			foreach (MusicCondition c in metConditions) {
				time = Mathf.Max(time, c.TimeTriggered);
			}
			return time;
		}
	}

	private MusicManager Manager {
		get {
			MusicManager manager = GetComponentInParent<MusicManager>();
			return manager != null ? manager : FindObjectOfType<MusicManager>();
		}
	}

	public void Play(MusicCondition condition) {
		// A playlist that becomes active again starts from its first track.
		if (metConditions.Count == 0) {
			order.Clear();
		}
		if (!metConditions.Contains(condition)) {
			metConditions.Add(condition);
		}
		MusicManager manager = Manager;
		if (manager != null) {
			manager.StartPlaylist(this);
		}
	}

	public void Stop(MusicCondition condition) {
		metConditions.Remove(condition);
		MusicManager manager = Manager;
		// The playlist stays active while any other of its conditions is still met.
		if (metConditions.Count == 0 && manager != null) {
			manager.StopPlaylist(this);
		}
	}

	/// <summary>
	/// Seconds to wait before the next track: a random whole number from 0 to maxTimeBetweenTracks.
	/// </summary>
	public float GetWaitTime() {
		return Random.Range(0, maxTimeBetweenTracks + 1);
	}

	/// <summary>
	/// False when the playlist is empty, or when it has played every track and does not repeat.
	/// reset starts the list over (reshuffled when shuffle is set).
	/// </summary>
	public bool GetNextTrack(out MusicTrack track, bool reset) {
		track = null;
		if (tracks == null || tracks.Count == 0) {
			return false;
		}

		if (reset || order.Count == 0 || (nextIndex >= order.Count && repeat)) {
			Reorder();
		}

		if (nextIndex >= order.Count) {
			return false;
		}

		track = order[nextIndex++];
		return true;
	}

	private void Reorder() {
		order = new List<MusicTrack>(tracks);
		if (shuffle) {
			for (int i = order.Count - 1; i > 0; i--) {
				int j = Random.Range(0, i + 1);
				MusicTrack t = order[i];
				order[i] = order[j];
				order[j] = t;
			}
		}
		nextIndex = 0;
	}
}
