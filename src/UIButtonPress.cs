/*
 * Tweens the target (this object unless one is assigned) to 80% of the scale captured in Start
 * over 0.1 seconds while pressed, and back on release.
 */
using UnityEngine;

public class UIButtonPress : MonoBehaviour {

	[SerializeField]
	GameObject target;
	Vector3 tweenedScale;
	Vector3 originalScale;

	int width;
	int height;

	int tweenWidth;
	int tweenHeight;

	void Start () 
	{
		if (target == null) {
			target = gameObject;
		}

		originalScale = target.transform.localScale;
		tweenedScale = originalScale * 0.8f;
	}
	
	void OnPress (bool isPressed) 
	{
		if (isPressed) {
			TweenScale.Begin(target, 0.1f, tweenedScale);
		}
		else {
			TweenScale.Begin(target, 0.1f, originalScale);
		}
	}
}
