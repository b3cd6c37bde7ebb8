/*
 * Lets the user draw streams with the mouse. Pressing the left button spawns a recorder from the
 * prefab under spawnParent and starts recording. Releasing the button stops that recorder and adds
 * it to players. Space toggles playback of every finished recorder at once. A non-null
 * currentPlayer marks a recording in progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StreamRecordingController : MonoBehaviour
{
	[SerializeField]
	private StreamRecorder recorderPrefab;

	[SerializeField]
	private GameObject spawnParent;

	private List<StreamRecorder> players;

	private StreamRecorder currentPlayer;

	private bool playingAll;

	private bool IsRecording
	{
		get
		{
			return this.currentPlayer != null;
		}
	}

	private void Awake()
	{
		this.players = new List<StreamRecorder>();
		this.currentPlayer = null;
		this.playingAll = false;
	}

	private void OnGUI()
	{
		// The label follows playingAll only, which Space toggles; recorders that stop themselves
		// at the end of playback do not change it.
		GUI.Label(new Rect(10f, 10f, 200f, 20f), "'Space' to " + ((!this.playingAll) ? "play" : "stop"));
	}

	private void Update()
	{
		if (!this.IsRecording && Input.GetMouseButtonDown(0))
		{
			this.currentPlayer = (UnityEngine.Object.Instantiate(this.recorderPrefab) as StreamRecorder);
			// The prefab's local position is read before reparenting and reapplied afterwards, so
			// it becomes an offset from spawnParent.
			Vector3 localPosition = this.currentPlayer.transform.localPosition;
			this.currentPlayer.transform.parent = this.spawnParent.transform;
			this.currentPlayer.transform.localPosition = localPosition;
			this.currentPlayer.transform.localRotation = Quaternion.identity;
			this.currentPlayer.transform.localScale = Vector3.one;
			this.currentPlayer.StartRecording();
		}
		else if (this.IsRecording && Input.GetMouseButtonUp(0))
		{
			this.currentPlayer.Stop();
			this.players.Add(this.currentPlayer);
			this.currentPlayer = null;
		}
		else if (Input.GetKeyDown(KeyCode.Space))
		{
			this.playingAll = !this.playingAll;
			foreach (StreamRecorder current in this.players)
			{
				if (this.playingAll)
				{
					current.StartPlaying();
				}
				else
				{
					current.Stop();
				}
			}
		}
	}
}
