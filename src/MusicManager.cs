using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Handles switching different playlists, playlists are controlled by conditions that are added as children to this script.
/// Conditions could be if a specific audio for ambient music, battle level music, specific fog level music, portal music
/// triggers these and sends to the music manager to play.
/// The most recently played track will be set based on time triggered and priority. The default playlist will be played
/// if no triggered playlists are active.
/// </summary>
public class MusicManager : MonoBehaviour {

	/// <summary>
	/// Kept sorted so index 0 is the playing playlist. The default playlist is never in this list.
	/// </summary>
	private List<MusicPlaylist> activePlaylists = new List<MusicPlaylist>();

	public MusicPlaylist defaultPlaylist;
	private MusicPlaylist pausedPlaylist;
	private MusicPlaylist.MusicTrack trackToPlay;
	
	
	/// <summary>
	/// Null when no triggered playlist is active, meaning the default is in use.
	/// </summary>
	public MusicPlaylist currentPlaylist {
		get {
			if (activePlaylists.Count > 0) {
				return activePlaylists[0];
			}
			return null;
		}
	}

	// Use this for initialization
	private IEnumerator Start () {
		// Without a default playlist nothing subscribes and no music is started.
		if (defaultPlaylist == null) {
			Debug.LogError("[MUSIC] No default playlist set!");
			yield break;
		}

		AR_AudioManager.Instance.onRoomMusicResume += TrackResumed;
		AR_AudioManager.Instance.onRoomMusicEnd += TrackEnded;
		
		// Wait until all conditions are ready before checking stuff.
		MusicCondition[] conditions = GetComponentsInChildren<MusicCondition>();
		// Waits for every child condition, so conditions already met have added their playlists
		// before the default is considered. One that never initialises blocks this.
		for (int i = 0; i < conditions.Length; i++) {
			while(!conditions[i].Initialised) {
				yield return 0;
			}
		}
		
		yield return 0;
		if (currentPlaylist == null) {
			// Start default with correct conditions.
			StartDefaultPlaylist();
		}
	}

	private void OnDestroy() {
		if (AR_AudioManager.IsCreated) {
			AR_AudioManager.Instance.onRoomMusicResume -= TrackResumed;
			AR_AudioManager.Instance.onRoomMusicEnd -= TrackEnded;
		}
	}

	/// <summary>
	/// Adds a playlist to the currently active playlists. Will be played if new highest priority.
	/// </summary>
	public void StartPlaylist(MusicPlaylist playlist) {
		// A playlist already active is ignored, so retriggering neither reorders nor restarts it.
		if (!activePlaylists.Contains(playlist)) {
			// Get current playlist and add new playlist
			MusicPlaylist previous = currentPlaylist;
			activePlaylists.Add(playlist);
			
			// populate an ordered list highest priority and last triggered first
			activePlaylists = activePlaylists.OrderByDescending<MusicPlaylist, int>(p => p.Priority)
				.ThenByDescending(p => p.TimeTriggered)
				.ToList();
			
			// If the playlists changed we need to play a new track.
			if (currentPlaylist != previous && pausedPlaylist == null) {
				// The previous playlist is kept to resume later. It can be null when the default
				// was playing.
				if (currentPlaylist.pausePreviousPlaylist) {
					pausedPlaylist = previous;
				}
				PlayNextTrack(currentPlaylist);
			}
		}
	}

	/// <summary>
	/// Removes the given playlist from the active playlist, if it is currently playing start the next playlist and track.
	/// </summary>
	public void StopPlaylist(MusicPlaylist playlist) {
		// Only removing the playing playlist changes the track. The next one is reset to its
		// start.
		if (currentPlaylist == playlist) {
			activePlaylists.Remove(playlist);
			// Remove to trigger default playlist
			if (currentPlaylist == null) {
				StartDefaultPlaylist();
			}
			else {
				PlayNextTrack(currentPlaylist, true);
			}
		}
		else {
			// It wasn't the active playlist, remove it and hope nothing changes.
			activePlaylists.Remove(playlist);
		}
	}

	/// <summary>
	/// Plays the next track of the default playlist.
	/// </summary>
	private void StartDefaultPlaylist() {
		PlayNextTrack(defaultPlaylist);
	}

	/// <summary>
	/// Gets the next track from the playlist (controlled there), and passes onto the audiomanager to play.
	/// </summary>
	private bool PlayNextTrack(MusicPlaylist playlist, bool reset = false) {
		// False when there is no playlist or it has no next track. Nothing is played then.
		if (playlist != null && playlist.GetNextTrack(out trackToPlay, reset)) {
			AR_AudioManager.Instance.ChangeMusicTrack(trackToPlay, playlist.pausePreviousPlaylist, playlist.waitForTransitionToComplete);
			return true;
		}
		return false;
	}

	/// <summary>
	/// If a paused playlist is not null, try and resume this playlist, continuing through the previous playlists.
	/// </summary>
	private void TrackResumed() {
		// Tries the paused playlist first. If it has no track, falls back to the current playlist,
		// then to the default.
		if (pausedPlaylist != null && !PlayNextTrack(pausedPlaylist)) {
			// If the previous playlist return false, set the pausedPlaylist to null and play the current playlist.
			// it'll play the default playlist if there's no current playlist.
			pausedPlaylist = null;
			if (!PlayNextTrack(currentPlaylist)) {
				StartDefaultPlaylist();
			}
		}
		else {
			pausedPlaylist = null;
		}
	}

	/// <summary>
	/// When a track ends start the next track from the playlist, or reset the current playlist. 
	/// </summary>
	private void TrackEnded(string musicId) {
		// must check as other music can finish (non-room music)
		if (trackToPlay.id == musicId) {
			Debug.Log("[MUSIC] " + Time.time + " Playlist track ended " + musicId);
			StartCoroutine(PlayNextTrack());	
		}
	}

	private IEnumerator PlayNextTrack() {
		if (currentPlaylist != null) {
			// Captured so a playlist change during the wait can be detected.
			MusicPlaylist cPlaylist = currentPlaylist;
			if (currentPlaylist.maxTimeBetweenTracks > 0) {
				yield return new WaitForSeconds(currentPlaylist.GetWaitTime());
			}
			// Check that it's still the current playlist after the wait
			if (currentPlaylist == cPlaylist && !PlayNextTrack(currentPlaylist)) {
				// A playlist with no next track is stopped, which hands play to the next active
				// playlist or the default.
				StopPlaylist(currentPlaylist);
			}
		}
		else {
			if (defaultPlaylist.maxTimeBetweenTracks > 0) {
				yield return new WaitForSeconds(defaultPlaylist.GetWaitTime());
			}
			// The default plays only if no triggered playlist became active during the wait.
			if (currentPlaylist == null) {
				PlayNextTrack(defaultPlaylist);
			}
        }
	}
}
