using UnityEngine;

/// <summary>
/// Turns the wardrobe avatar about its vertical axis when the player drags across it. A drag with
/// momentum keeps the avatar turning after the finger lifts, slowing down until it stops.
/// </summary>
public class WardrobeAvatarRotation : MonoBehaviour
{
	public Transform avatar;
	public float degreesPerUnit = 1f;
	public float momentumDamping = 5f;

	private float momentum;

	void Awake()
	{
		if (avatar == null)
		{
			avatar = transform;
		}
	}

	/// <summary>
	/// Turns the avatar by amount (drag units, scaled by degreesPerUnit). With momentum the last
	/// amount goes on being applied each frame and fades out.
	/// </summary>
	public void RotateByAmount(float amount, bool withMomentum)
	{
		avatar.Rotate(0f, amount * degreesPerUnit, 0f);
		momentum = withMomentum ? amount : 0f;
	}

	void Update()
	{
		if (Mathf.Abs(momentum) < 0.01f)
		{
			momentum = 0f;
			return;
		}

		momentum = Mathf.Lerp(momentum, 0f, momentumDamping * Time.deltaTime);
		avatar.Rotate(0f, momentum * degreesPerUnit, 0f);
	}
}
