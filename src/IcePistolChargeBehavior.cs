/*
 * Spins the object about its local rotationAxis at rotationSpeed degrees per second. The default
 * of 180 gives a half turn each second.
 */
using UnityEngine;

public class IcePistolChargeBehavior : MonoBehaviour
{
	public Vector3 rotationAxis = Vector3.up;

	public float rotationSpeed = 180f;

	private void Update()
	{
		base.transform.Rotate(this.rotationAxis * Time.deltaTime * this.rotationSpeed, Space.Self);
	}
}
