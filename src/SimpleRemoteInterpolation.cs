/*
 * Moves a remotely controlled object smoothly toward the last received position and rotation, and
 * drives its animator from that motion. SetTransform either stores a new target or snaps to it,
 * and Update eases toward the target and passes the remaining distance and its side to Locomotion
 * as speed and turn angle.
 */
using UnityEngine;

public class SimpleRemoteInterpolation : MonoBehaviour {
    Vector3 desiredPos;
    Quaternion desiredRot;
    Locomotion locomotion;

    float dampingFactor = 5f;
	
    void Start () {
        desiredPos = transform.position;
        desiredRot = transform.rotation;
    }
	
	public void SetTransform(Vector3 pos, Quaternion rot, bool interpolate) {
        if(interpolate) {
            desiredPos = pos;
            desiredRot = rot;
        }
        else {
            transform.position = pos;
            transform.rotation = rot;
        }
    }

    void Update () {
        // Each frame closes a share of the remaining gap: at 60 fps, 5 × 1/60 ≈ 0.083, so about 8%
        // of the distance.
        transform.position = Vector3.Lerp(transform.position, desiredPos, Time.deltaTime * dampingFactor);
        transform.rotation = Quaternion.Slerp(transform.rotation, desiredRot, Time.deltaTime * dampingFactor);

        Animator animator = GetComponentInChildren<Animator>();
		if (animator) {
			if (locomotion == null) {
				locomotion = new Locomotion(animator);
			}

			Vector3 delta = desiredPos - transform.position;
			// The remaining distance is capped at 1 and then scaled by 6 below, so Locomotion
			// receives a speed from 0 to 6.
			float speed = Mathf.Clamp (delta.magnitude, 0f, 1f);
			float directionAngle = 0f;
			if (speed > 0.01f) {
				Vector3 deltaCross = Vector3.Cross (transform.forward, delta.normalized);
				// The sign of the cross product's y turns the unsigned angle into a signed one:
				// positive when the target lies to the right, negative to the left.
				directionAngle = Vector3.Angle (transform.forward, delta.normalized) * (deltaCross.y < 0 ? -1 : 1);
			}
			locomotion.Do (speed * 6f, directionAngle);
		}
    }
}
