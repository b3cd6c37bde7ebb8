using UnityEngine;

/// <summary>
/// A free camera for looking around a room, switched on from the developer console in place of
/// the player's camera. While on it flies with the movement axes.
/// </summary>
public class FlyThroughCamera : MonoBehaviour
{
	public Camera cam;
	public float speed = 10f;

	void Awake()
	{
		if (cam == null)
		{
			cam = GetComponent<Camera>();
		}
		TurnOff();
	}

	public void TurnOn()
	{
		if (cam)
		{
			cam.enabled = true;
		}
		enabled = true;
	}

	public void TurnOff()
	{
		if (cam)
		{
			cam.enabled = false;
		}
		enabled = false;
	}

	void Update()
	{
		float step = speed * Time.deltaTime;
		transform.Translate(Input.GetAxis("Horizontal") * step, 0f, Input.GetAxis("Vertical") * step);
	}
}
