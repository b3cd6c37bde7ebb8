using System.Collections;
using System.Collections.Generic;
using Bundles;
using UnityEngine;

/// <summary>
/// Music condition that triggers and fails when matching condition are met (which is implemented in inherited classes).
/// </summary>
[RequireComponent(typeof(MusicPlaylist))]
public class MusicCondition : MonoBehaviour {

	/// <summary>
	/// Whether the condition has been initialised (i.e. listeners are set up).
	/// </summary>
	public bool Initialised { get; private set; }

	public int priority;
	public bool canFail = true;
	public float TimeTriggered { get; private set; }

	protected MusicPlaylist playlist;


	private void Awake() {
		playlist = GetComponent<MusicPlaylist>();
	}

	private IEnumerator Start() {
		// Initialise, and every subclass wait inside it, starts only after bundles are
		// initialised.
		while (!BundleManager.Instance.IsInitialized) {
			yield return 0;
		}
		
		Initialise();
	}

	[ContextMenu("Test Trigger")]
	public void TriggerConditionMet() {
		// TimeTriggered is stamped before the playlist is asked to play.
		TimeTriggered = Time.time;
		playlist.Play(this);
	}

	[ContextMenu("Test Trigger Fail")]
	public void TriggerConditionFail() {
		// When canFail is false, a met condition is never withdrawn. A missing playlist is
		// skipped.
		if (canFail && playlist) {
			playlist.Stop(this);
		}
	}

	/// <summary>
	/// Subclasses call this only after their listeners are set up. MusicManager's startup waits on
	/// Initialised.
	/// </summary>
	protected virtual void Initialise() {
		Initialised = true;
	}
}
