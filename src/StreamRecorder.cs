/*
 * Replays one recorded 2D path as a ribbon of numSegments points. Each frame it samples the
 * PositionRecorder at the head and at evenly spaced points behind it, by time or by path distance.
 * It sets each StreamTraveller's position and heading and hands the list to a StreamMeshController
 * created in Awake. StartRecording and StartPlaying both call Stop first, which zeroes the
 * playhead, disables input mapping and hides this object and the mesh. Playback then stops itself
 * once the playhead passes the last recorded time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StreamRecorder : MonoBehaviour
{
	private enum RecordMode
	{
		Distance = 0,
		Time
	}

	[SerializeField]
	private PositionRecorder recorder;

	[SerializeField]
	private StreamRecorder.RecordMode recordMode;

	[SerializeField]
	private int numSegments = 3;

	[SerializeField]
	private float totalDurationInTimeMode = 0.5f;

	[SerializeField]
	private float totalLengthInDistanceMode = 500f;

	[SerializeField]
	private StreamMeshController streamPrefab;

	[SerializeField]
	private MapGameObjectToInput mapToInput;

	private StreamMeshController visuals;

	private List<StreamTraveller> travellers;

	private GameObject travellerParent;

	private float currentTime;

	private bool isRecording;

	private void Awake()
	{
		this.travellers = new List<StreamTraveller>();
		this.visuals = (UnityEngine.Object.Instantiate(this.streamPrefab) as StreamMeshController);
		this.visuals.gameObject.SetActive(false);
		// Calling Stop here starts the recorder hidden, with input mapping off, until
		// StartRecording or StartPlaying runs.
		this.Stop();
	}

	private void Update()
	{
		if (!this.recorder)
		{
			return;
		}
		// This applies only during playback. Once the playhead passes the end of the recording,
		// Stop hides everything and rewinds currentTime to 0, and the rest of this Update still
		// runs.
		if (!this.isRecording && this.currentTime > this.recorder.LastRecordedTime)
		{
			this.Stop();
		}
		switch (this.recordMode)
		{
		case StreamRecorder.RecordMode.Time:
			this.UpdateInTimeMode();
			break;
		case StreamRecorder.RecordMode.Distance:
			this.UpdateInDistanceMode();
			break;
		default:
			// Any recordMode value outside the two enum members throws.
			throw new NotSupportedException();
		}
		// The playhead advances after sampling, so the first frame samples time 0.
		this.currentTime += Time.smoothDeltaTime;
		this.visuals.UpdateMesh(this.travellers);
	}

	private StreamTraveller GetTraveller(int index)
	{
		// Grows the list lazily so it always holds at least index+1 travellers, reusing existing
		// ones.
		while (this.travellers.Count <= index)
		{
			StreamTraveller item = new StreamTraveller();
			this.travellers.Add(item);
		}
		return this.travellers[index];
	}

	private void UpdateInTimeMode()
	{
		float headTime = this.currentTime;
		float tailTime = headTime - this.totalDurationInTimeMode;
		// With the defaults, 0.5 s over 3 segments gives a spacing of 0.25 s: the head is at t,
		// the middle at t-0.25 and the tail at t-0.5.
		float segmentSpacing = this.totalDurationInTimeMode / (this.numSegments - 1);
		for (int i = 0; i < this.numSegments; i++)
		{
			StreamTraveller traveller = this.GetTraveller(i);
			float segmentTime;
			if (i == 0)
			{
				segmentTime = headTime;
			}
			else if (i == this.numSegments - 1)
			{
				segmentTime = tailTime;
			}
			else
			{
				segmentTime = headTime - i * segmentSpacing;
			}
			float lastRecordedTime = this.recorder.LastRecordedTime;
			// The heading sample sits 0.01 s before the segment, clamped to the last recorded
			// time. This keeps the direction pointing along the travel path even when the segment
			// lies past the recording's end.
			float time = ((segmentTime <= lastRecordedTime) ? segmentTime : lastRecordedTime) - 0.01f;
			Vector2 position = (Vector2)this.recorder.GetValueAtTime(segmentTime);
			Vector2 behind = (Vector2)this.recorder.GetValueAtTime(time);
			traveller.Pos = position;
			Vector2 normalized = (position - behind).normalized;
			// Rot is the signed angle from straight up to the travel direction.
			traveller.Rot = MathUtil.SignedAngle2D(Vector2.up, normalized);
		}
	}

	private void UpdateInDistanceMode()
	{
		float distanceAtTime = this.recorder.GetDistanceAtTime(this.currentTime);
		float tailDistance = distanceAtTime - this.totalLengthInDistanceMode;
		// With the defaults, 500 over 3 segments puts the points at d, d-250 and d-500 along the
		// path.
		float segmentSpacing = this.totalLengthInDistanceMode / (this.numSegments - 1);
		for (int i = 0; i < this.numSegments; i++)
		{
			StreamTraveller traveller = this.GetTraveller(i);
			float segmentDistance;
			if (i == 0)
			{
				segmentDistance = distanceAtTime;
			}
			else if (i == this.numSegments - 1)
			{
				segmentDistance = tailDistance;
			}
			else
			{
				segmentDistance = distanceAtTime - i * segmentSpacing;
			}
			float lastRecordedDistance = this.recorder.LastRecordedDistance;
			float distance = ((segmentDistance <= lastRecordedDistance) ? segmentDistance : lastRecordedDistance) - 0.01f;
			Vector2 position = (Vector2)this.recorder.GetValueAtDistance(segmentDistance);
			// The point behind is found by converting its distance to a time and then sampling by
			// time.
			float timeAtDistance = this.recorder.GetTimeAtDistance(distance);
			Vector2 behind = (Vector2)this.recorder.GetValueAtTime(timeAtDistance);
			traveller.Pos = position;
			Vector2 normalized = (position - behind).normalized;
			traveller.Rot = MathUtil.SignedAngle2D(Vector2.up, normalized);
		}
	}

	public void StartPlaying()
	{
		// Stop rewinds to 0 and leaves isRecording false, so this replays from the start and ends
		// itself.
		this.Stop();
		base.gameObject.SetActive(true);
		this.visuals.gameObject.SetActive(true);
	}

	public void StartRecording()
	{
		this.Stop();
		for (int i = 0; i < this.numSegments; i++)
		{
			StreamTraveller traveller = this.GetTraveller(i);
			// Every segment starts at (0,10) facing up, so the mesh has a defined shape before the
			// first samples arrive.
			traveller.Pos = new Vector2(0f, 10f);
			traveller.Rot = 0f;
		}
		this.visuals.UpdateMesh(this.travellers);
		base.gameObject.SetActive(true);
		this.visuals.gameObject.SetActive(true);
		// isRecording is set after Stop, which clears it. It keeps Update from stopping while the
		// recording is still growing.
		this.isRecording = true;
		this.mapToInput.enabled = true;
	}

	public void Stop()
	{
		this.isRecording = false;
		this.currentTime = 0f;
		this.mapToInput.enabled = false;
		base.gameObject.SetActive(false);
		this.visuals.gameObject.SetActive(false);
	}
}
