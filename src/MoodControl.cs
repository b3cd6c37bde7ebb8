/*
 * Blends a mood color between happy and sad by intermediate, even in edit mode. Whenever either
 * slider changes, it broadcasts that color and fogAmt to onMoodChange subscribers. It also pulls
 * the scene fog closer as the mood moves toward sad.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class MoodControl : MonoBehaviour
{
	public delegate void MoodHandler(Color currentColor, float fogAmt);

	[Range(0f, 1f)]
	public float intermediate;

	[Range(0f, 1f)]
	public float fogAmt;

	private float lastValue;

	private float lastFog;

	public Color happy = new Color(1f, 1f, 1f, 1f);

	public Color sad = new Color(0f, 0f, 0f, 1f);

	private Color currentColor = new Color(1f, 1f, 1f, 1f);

	public static event MoodControl.MoodHandler onMoodChange;

	private void Update()
	{
		float value = this.intermediate;
		float fog = this.fogAmt;
		// Comparing with last frame's values fires the event only on a change, not every frame.
		if (value != this.lastValue || fog != this.lastFog)
		{
			this.currentColor = Color.Lerp(this.happy, this.sad, this.intermediate);
			if (MoodControl.onMoodChange != null)
			{
				MoodControl.onMoodChange(this.currentColor, fog);
			}
		}
		this.lastValue = value;
		this.lastFog = fog;
		// An intermediate of 0 gives fog from 30 to 50 units, and 1 gives fog from 10 to 30.
		RenderSettings.fogStartDistance = 10f + (1f - this.intermediate) * 20f;
		RenderSettings.fogEndDistance = 30f + (1f - this.intermediate) * 20f;
	}
}
