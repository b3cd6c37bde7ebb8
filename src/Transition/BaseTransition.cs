/*
 * Abstract base for room transitions. Subclasses supply the room key, the bundle key and a load
 * coroutine, and ChangeRoom rejects a null callback. WaitForMusic is a helper coroutine that
 * requests caching of every track marked PreloadOnTransition in the scene's playlists. It reports
 * combined progress and finishes once every request has completed.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Transition
{
	public abstract class BaseTransition
	{
		public float Progress { get; protected set; }
		public bool  IsOk     { get; protected set; }
		public abstract string RoomKey { get; }

		public BaseTransition()
		{
			Progress = 0;
			IsOk     = true;
		}

		public virtual void ChangeRoom(Action<bool> onFinish)
		{
			if (onFinish == null)
				throw new System.ArgumentNullException();   // use onFinish(true) for success, onFinish(false) for failure.
		}

		public abstract Bundles.BundleKey ToBundleKey();
		public abstract IEnumerator LoadCoroutine();

		protected IEnumerator WaitForMusic(Action<float> onProgress)
		{
			var tracks = UnityEngine.Object.FindObjectsOfType<MusicPlaylist>();
			var preloadTracks = new List<MusicPlaylist.MusicTrack>();

			foreach (MusicPlaylist track in tracks)
			{
				foreach (MusicPlaylist.MusicTrack track2 in track.tracks)
				{
					if (track2.streamType == MusicPlaylist.MusicStreamType.PreloadOnTransition)
					{
						preloadTracks.Add(track2);
					}
				}
			}

			// All the closures share this counter, which counts completed tracks and drives both
			// the progress figure and the wait loop.
			int counter = 0;
			foreach (MusicPlaylist.MusicTrack track in preloadTracks)
			{
				System.Action<float> HandleMusicProgress = delegate (float p)
				{
					// With 4 tracks, 1 finished and a request at 0.5, this reports (1 + 0.5) / 4 =
					// 0.375.
					if (onProgress != null)
						onProgress((counter + p) / preloadTracks.Count);
				};

				System.Action HandleMusicComplete = delegate ()
				{
					UnityEngine.Debug.Log("[MUSIC] " + UnityEngine.Time.time + " Finished loading " + track.id);
					counter += 1;
				};

				AR_AudioManager.Instance.CacheMusicBundle(track.id, false, Requests.RequestType.MusicPreloadCritical, HandleMusicProgress, HandleMusicComplete);
			}

			// If no track needs preloading, this loop ends at once without yielding.
			while (counter < preloadTracks.Count)
				yield return null;
		}
	}
}
