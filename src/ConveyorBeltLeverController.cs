/*
 * Lever controls that push a UIScrollView's momentum left or right and animate the matching lever
 * tweens. Each LeverMove call sets moving, and LateUpdate clears it every frame. In Update, a
 * false flag plays both lever tweens in reverse. The static instance is set in Start.
 */
using UnityEngine;

public class ConveyorBeltLeverController : MonoBehaviour
{
	public static ConveyorBeltLeverController instance;

	public TweenRotation LeftOn;
	public TweenRotation RightOn;

	public UIDragScrollView DragScrollViewLink;
	public UIScrollView ScrollViewLink;

	Vector3 momentive;

	private bool moving;


	void Start ()
	{
		instance = this;
	}

	public void LeverMoveLeft()
	{
		//Forces the drag view to remain in focus so that the rolling doesn't cease
		UICamera.selectedObject = ScrollViewLink.gameObject;

		Vector4 scrollViewRegion = ScrollViewLink.panel.finalClipRegion;
		Bounds scrollViewBounds = ScrollViewLink.bounds;
		// Half the clip width. When the clip region reports zero width, the full Screen.width is
		// used instead and is not halved.
		float halfScrollViewWidth = scrollViewRegion.z == 0f ? (int)Screen.width : scrollViewRegion.z * 0.5f;
		
		// Pushes only while the content's left edge lies past the clip region's left edge, so
		// there is content left to bring into view. Each call adds 0.01 to the x momentum, so
		// repeated calls build it up.
		if (scrollViewBounds.min.x < scrollViewRegion.x - halfScrollViewWidth)
		{
			momentive = ScrollViewLink.currentMomentum;
			momentive.x += 0.01f;
			ScrollViewLink.currentMomentum = momentive;
			
			moving = true;
			
			LeftOn.PlayForward();
		}
	}

	public void LeverMoveRight()
	{
		UICamera.selectedObject = ScrollViewLink.gameObject;

		Vector4 scrollViewRegion = ScrollViewLink.panel.finalClipRegion;
		Bounds scrollViewBounds = ScrollViewLink.bounds;
		float halfScrollViewWidth = scrollViewRegion.z == 0f ? (int)Screen.width : scrollViewRegion.z * 0.5f;

		// Mirror of the left lever: pushes only while the content's right edge lies past the
		// clip's right edge, lowering x momentum by 0.01 per call.
		if (scrollViewBounds.max.x > scrollViewRegion.x + halfScrollViewWidth)
		{
			momentive = ScrollViewLink.currentMomentum;
			momentive.x -= 0.01f;
			ScrollViewLink.currentMomentum = momentive;

			moving = true;

			RightOn.PlayForward();
		}
	}

	void Update ()
	{
		if(!moving)
		{
			LeftOn.PlayReverse();
			RightOn.PlayReverse();
		}
	}

	void LateUpdate ()
	{
		moving = false;
	}
}
