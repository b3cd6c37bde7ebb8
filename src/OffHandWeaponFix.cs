/*
 * Each frame, finds the grandparent transform if none is set and forces its local Euler rotation
 * to localRotationOffset.
 */
using UnityEngine;

public class OffHandWeaponFix : MonoBehaviour {

	public Vector3 localRotationOffset;
	public Vector3 startingLocalRotation;
	public Transform myWeapon;
	
	// Update is called once per frame
	void Update () {
		
		if (!myWeapon)
		{
			myWeapon = transform.parent;
			if (myWeapon)
			{
				myWeapon = myWeapon.parent;
				startingLocalRotation = myWeapon.localEulerAngles;
			}
		}
		if (myWeapon)
		{
			myWeapon.localEulerAngles = localRotationOffset;
		}
		
	}
}
