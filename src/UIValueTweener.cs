using UnityEngine;

/// <summary>
/// Tweens a plain number: value runs from "from" to "to" along the tween's curve. Panels play it
/// forward and in reverse, and find the tweens of one page by tweenGroup.
/// </summary>
public class UIValueTweener : UITweener
{
	public float from = 0f;
	public float to = 1f;
	public float value;

	/// <summary>
	/// Not clamped, so a curve that overshoots takes value past "to".
	/// </summary>
	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = from * (1f - factor) + to * factor;
	}
}
