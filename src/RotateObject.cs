/*
 * Spins the object by Amount degrees per second around each axis.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour
{
	public Vector3 Amount;

	void FixedUpdate()
	{
		transform.eulerAngles += Amount * Time.deltaTime;
	}
}
