/*
 * Grows the particle system's start size by sizeChangeSpeed units per second.
 */
using UnityEngine;

public class ChangeParticleSize : MonoBehaviour {

	public ParticleSystem myParticle;
	public float sizeChangeSpeed = 1f;

	void Update () {
		myParticle.startSize = myParticle.startSize + Time.deltaTime * sizeChangeSpeed;
	}
}
