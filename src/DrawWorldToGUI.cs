/*
 * Each frame moves this NGUI object to where a world-space target appears on screen. It picks the
 * active non-UI camera with the highest depth as the world camera, projects the target through it,
 * and maps the result back through the UI camera. The chosen camera is cached in mainCam.
 * GetWorldTargetScreenPos and GetScreenPosOfTarget also use it, so they return nothing useful
 * until a placement pass has run.
 */
using UnityEngine;
using InteractionSystem;

/// <summary>
/// Places this widget at the screen position of a world target
/// </summary>

public class DrawWorldToGUI : MonoBehaviour {

	public Vector3 PixelOffset;
	public Vector3 WorldOffset;
	public Transform WorldTarget;

	/// <summary>
	/// Reselected whenever it is null, disabled or on an inactive GameObject.
	/// </summary>
	private Camera mainCam;
	public bool allowOffScreen = true;

	void Update () 
	{
		SetNGUITransfromFromWorldPoint();

	}
	
	public void SetNGUITransfromFromWorldPoint()
	{
		if(!WorldTarget)
		{
			return;
		}

		Camera uiCamera = UICamera.mainCamera;
		if(mainCam == null || !mainCam.enabled || !mainCam.gameObject.activeSelf)
		{
			mainCam = Camera.main;
			// Starts from Camera.main and switches to any deeper camera, skipping the UI camera,
			// inactive cameras and cameras on the "GUI 2D" layer.
			foreach(Camera cam in Camera.allCameras)
			{
				if(cam == uiCamera || !cam.gameObject.activeSelf || cam.gameObject.layer == LayerMask.NameToLayer("GUI 2D"))
					continue;
				if(cam.depth > mainCam.depth)
				{
					mainCam = cam;
				}
			}
		}

		Vector3 pixelOffset = PixelOffset;

		Vector3 worldTargetPos = WorldTarget.position + WorldOffset;
		Vector3 pos = mainCam.WorldToScreenPoint(worldTargetPos);	// Calculate world point center to screen center
		// Screen pixels become viewport fractions. With allowOffScreen, values may fall outside
		// 0..1 so the widget follows an off-screen target; otherwise it is pinned to the screen
		// edge.
		if(allowOffScreen)
		{
			// To prevent conversion overflow issue
			pos.x = pos.x / Screen.width;
			pos.y = pos.y / Screen.height;
		}
		else
		{
			pos.x = Mathf.Clamp01(pos.x / Screen.width);
			pos.y = Mathf.Clamp01(pos.y / Screen.height);
		}

		transform.position =  uiCamera.ViewportToWorldPoint(pos);


		// For an orthographic UI camera, the widget is shifted by its own bounds size, then by the
		// pixel offset, and local z is forced to 0 to keep it on the UI plane.
		if(uiCamera.isOrthoGraphic)
		{
			Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds(transform);
			Vector3 size = new Vector3(bounds.size.x, bounds.size.y, 1);
			transform.localPosition = transform.localPosition + size;

			
			Vector3 centerPos = transform.localPosition + pixelOffset;
			transform.localPosition = new Vector3(centerPos.x, centerPos.y, 0);
		}
	}

	public bool GetWorldTargetScreenPos(out Vector3 pos)
	{
		pos = Vector3.zero;
		// Returns false while no camera has been chosen yet or no target is set; WorldOffset is
		// not applied here.
		if(mainCam != null && WorldTarget)
		{
			pos = mainCam.WorldToScreenPoint(WorldTarget.position);
			return true;
		}
		return false;
	}

	public Vector3 GetScreenPosOfTarget(Transform target, Vector3 offset)
	{
		if(mainCam != null && target)
		{
			return mainCam.WorldToScreenPoint(target.position + offset);
		}
		// This zero result cannot be told apart from a real screen origin.
		return Vector3.zero;
	}
}
