/*
 * Tilts this object's grandparent about its local Z axis on a timer. From reverseRotationTimer the
 * tilt grows at rotationSpeed degrees per second up to maximumRotation, and after
 * resetRotationTimer it shrinks back to zero. The Z angle is set to rotationStart minus the tilt.
 */
using UnityEngine;
public class RocketHammerRotationAdjust : MonoBehaviour
{
    public float timer;

    public float reverseRotationTimer = 0.0f;

    public float resetRotationTimer = 0;

    public float rotationStart;

    public float rotationOffset;

    public float maximumRotation = 90.0f;

    public float rotationSpeed = 180.0f;

    public Transform myWeapon;

    void LateUpdate()
    {
        if (myWeapon == null)
        {
            myWeapon = transform.parent;

            if (myWeapon != null)
            {
                myWeapon = myWeapon.parent;
                // This is not 0 (presumably because the weapon model is in a strange position in the main model)
                rotationStart = myWeapon.localEulerAngles.z;
            }
        }

        if (myWeapon != null)
        {
            timer += Time.deltaTime;
            if (timer >= reverseRotationTimer && timer < resetRotationTimer)
            {
                // With the defaults 180 and 90, full tilt takes half a second; if both timers stay
                // at 0, only the return branch runs, so no tilt appears.
                rotationOffset += Time.deltaTime * rotationSpeed;
                if (rotationOffset > maximumRotation)
                {
                    rotationOffset = maximumRotation;
                }
            }

            if (timer > resetRotationTimer)
            {
                rotationOffset -= Time.deltaTime * rotationSpeed;

                if (rotationOffset < 0)
                {
                    rotationOffset = 0;
                }
            }

            myWeapon.localEulerAngles = new Vector3(myWeapon.localEulerAngles.x, myWeapon.localEulerAngles.y, rotationStart - rotationOffset);
        }
    }
}
