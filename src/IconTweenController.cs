/*
 * Sets a static instance in Start. SetStage1 and SetStage3 play their icon tweens forward, and
 * SetSlider toggles the stage 3 icon and the pointer arrow together.
 */
using UnityEngine;

public class IconTweenController : MonoBehaviour
{

	public static IconTweenController instance;

	public TweenPosition Stage1Babel;
	public TweenPosition Stage3Babel;
	public TweenRotation BabelPointerArrow;

	void Start ()
	{
		instance = this;
	}
	
	void Update ()
	{
	
	}

	public void SetStage1()
	{
		Stage1Babel.PlayForward();
	}

	public void SetStage3()
	{
		Stage3Babel.PlayForward();
	}
	
	public void SetSlider()
	{
		Stage3Babel.Toggle();
		BabelPointerArrow.Toggle();
	}
}
