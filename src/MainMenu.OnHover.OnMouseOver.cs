/*
 * Plays a TweenPosition forward on hover and in reverse when the hover ends, falling back to a
 * sibling component and warning at start if there is none.
 */
using UnityEngine;

public class UIOnHoverEvent : MonoBehaviour {

	public TweenPosition tween;
	// Use this for initialization
	void Start () {
		if(!tween)
			tween = GetComponent<TweenPosition>();

		if(!tween)
			Debug.LogWarning("Tween not assigned");
	}

	public void OnHover(bool isOver)
	{
		if(isOver)
			tween.PlayForward();
		else
			tween.PlayReverse();
	}
}
