using UnityEngine;

/// <summary>
/// While enabled, keeps the object under the mouse pointer, as seen through uiCamera (by default
/// the camera that draws the object's layer). The object's own depth is kept.
/// </summary>
public class LockToMousePosition : MonoBehaviour
{
	public Camera uiCamera;

	void LateUpdate()
	{
		if (uiCamera == null)
		{
			uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
			if (uiCamera == null)
			{
				return;
			}
		}

		Vector3 mouse = Input.mousePosition;
		mouse.z = uiCamera.WorldToScreenPoint(transform.position).z;
		Vector3 world = uiCamera.ScreenToWorldPoint(mouse);
		transform.position = new Vector3(world.x, world.y, transform.position.z);
	}
}
