using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays several tweens as one, each from its start: the listed ones, or else every tween on this
/// object.
/// </summary>
public class UIMetaTweener : MonoBehaviour
{
	public List<UITweener> tweeners = new List<UITweener>();

	public void PlayForward()
	{
		IEnumerable<UITweener> toPlay = tweeners.Count > 0 ? (IEnumerable<UITweener>)tweeners : GetComponents<UITweener>();
		foreach (UITweener tweener in toPlay)
		{
			if (tweener != null)
			{
				tweener.ResetToBeginning();
				tweener.PlayForward();
			}
		}
	}
}
