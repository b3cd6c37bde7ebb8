/*
 * Touch handler for a lever. OnPress records whether the lever is held down.
 */
using UnityEngine;

public class LeverTouchEventHandler : MonoBehaviour
{

	private bool mIsPressed = false;

	public bool isLeft = true;
	public float interval = 0.25f;

	public float mNextClick = 0f;

	void OnPress(bool isPressed)
	{
		mIsPressed = isPressed;
		
		mNextClick = Time.realtimeSinceStartup + interval;
	}
	
	void Update()
	{
		// Each frame the lever is held, this calls ConveyorBeltLeverController.instance's left or
		// right move, according to isLeft.
		if (mIsPressed)
		{
			mNextClick = Time.realtimeSinceStartup + interval;

			if( isLeft )
			{
				ConveyorBeltLeverController.instance.LeverMoveLeft();
			}
			else
			{
				ConveyorBeltLeverController.instance.LeverMoveRight();
			}
		}
	}

}
