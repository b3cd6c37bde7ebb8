/*
 * Finds an object named "RocketHammertargetVFX" and then hands the weapon over to a detached
 * effect. The weapon, this object's grandparent, is shrunk to zero scale and follows the effect's
 * root bone for hideTimer seconds. After that its scale and recorded local position are restored
 * and the effect is destroyed, while this object keeps facing the target.
 */
using UnityEngine;
public class HideWeaponBehavior : MonoBehaviour
{
    public bool foundWeapon, foundTarget;

    public GameObject target;

    public Vector3 Offset;

    public Transform WeaponTransform;

    public float hideTimer = 1.0f;

    public GameObject myWeaponVFX;

    public Transform myWeaponVFXRootBone;

    public Vector3 originalPosition;

    void Update()
    {
        // Find Target
        if (target == null)
        {
            // Searches by name each frame until found; once target is set the search stops, even
            // if the grandparent chain is missing.
            target = GameObject.Find("RocketHammertargetVFX");
            
            if (target != null)
            {
                foundTarget = true;
                WeaponTransform = transform.parent;

                if (WeaponTransform != null && WeaponTransform.parent != null)
                {
                    WeaponTransform = WeaponTransform.parent;
                    originalPosition = WeaponTransform.localPosition;

                    foundWeapon = true;

                    // Detaching keeps this object and the effect under it free of the weapon's
                    // movement and of the zero scale set next.
                    transform.parent = null;

                    transform.position = WeaponTransform.position;
                    transform.rotation = Quaternion.identity;

                    myWeaponVFX.transform.parent = transform;
                    myWeaponVFX.transform.localPosition = Vector3.zero;
                    myWeaponVFX.transform.localEulerAngles = Vector3.zero;

                    WeaponTransform.localScale = Vector3.zero;
                }
            }
        }

        if (foundWeapon)
        {
            hideTimer = hideTimer - Time.deltaTime;
            if (hideTimer <= 0)
            {
                WeaponTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                WeaponTransform.localPosition = originalPosition;
                if (myWeaponVFX != null)
                {
                    Destroy(myWeaponVFX);
                }
            }
            else
            {
                if(myWeaponVFXRootBone != null)
                {
                    WeaponTransform.position = myWeaponVFXRootBone.position;
                }
            }
        }

        if (target != null)
        {
            if (foundWeapon)
            {
                transform.LookAt(target.transform);

                // Offset is added once and then cleared, so a later change nudges the effect a
                // single time.
                if (Offset != Vector3.zero)
                {
                    myWeaponVFX.transform.localPosition = myWeaponVFX.transform.localPosition + Offset;
                    Offset = Vector3.zero;
                }
            }
        }
    }
}
