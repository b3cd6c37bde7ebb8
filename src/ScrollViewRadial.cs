using UnityEngine;

/// <summary>
/// A scroll view that turns its transform about z instead of sliding it. Momentum x is the turn:
/// positive turns clockwise (the z angle falls), and it dies away like NGUI's scroll momentum.
/// Either way can be blocked. Whenever the angle changes, from momentum or from anything else that
/// turns the transform, the inventory bar above is told the new angle.
/// </summary>
public class ScrollViewRadial : MonoBehaviour
{
	// A momentum of 0.28 carries the wheel on by one 10-degree slot.
	public float degreesPerMomentum = 321f;
	public float dampenStrength = 9f;
	// Momentum per pixel of horizontal drag.
	public float dragMomentumPerPixel = 0.02f;

	public bool restrictClockwiseMovement;
	public bool restrictCounterClockwiseMovement;

	// Whether momentum moves the wheel; set by whoever gives it momentum.
	public bool mShouldMove = true;
	public Vector3 mMomentum = Vector3.zero;

	private UIInventoryBarController barController;
	private float lastAngle = float.NaN;

	public Vector3 currentMomentum
	{
		get { return mMomentum; }
		set { mMomentum = value; }
	}

	void Start()
	{
		barController = GetComponentInParent<UIInventoryBarController>();
	}

	/// <summary>
	/// A drag on an item of the wheel: rightward turns it clockwise.
	/// </summary>
	public void Drag(Vector2 delta)
	{
		if (!enabled)
		{
			return;
		}
		mShouldMove = true;
		mMomentum = new Vector3(delta.x * dragMomentumPerPixel, 0f, 0f);
	}

	void LateUpdate()
	{
		float dt = Time.deltaTime;

		if (mMomentum.x > 0f && restrictClockwiseMovement || mMomentum.x < 0f && restrictCounterClockwiseMovement)
		{
			mMomentum = Vector3.zero;
		}

		if (mShouldMove && mMomentum.x != 0f && dt > 0f)
		{
			Vector3 angles = transform.eulerAngles;
			angles.z -= mMomentum.x * degreesPerMomentum * dt;
			transform.eulerAngles = angles;

			mMomentum *= (float)System.Math.Exp(-dampenStrength * dt);
			if (Mathf.Abs(mMomentum.x) < 0.0005f)
			{
				mMomentum = Vector3.zero;
			}
		}
		else if (!mShouldMove)
		{
			mMomentum = Vector3.zero;
		}

		// Rounded, so that an angle set to a whole slot (20) does not read back as 19.9999.
		float angle = Mathf.Repeat((float)System.Math.Round(transform.eulerAngles.z * 1000f) / 1000f, 360f);
		if (angle != lastAngle)
		{
			lastAngle = angle;
			if (barController != null && barController.FilteredItems != null)
			{
				barController.DegreeShift(angle);
			}
		}
	}
}
