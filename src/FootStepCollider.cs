/*
 * Adds a small trigger sphere, raised one unit up, and moves the object to the "Audio" layer.
 */
using UnityEngine;

public class FootStepCollider : MonoBehaviour {

	private void Start() {
		var footStepCollider = gameObject.AddComponent<SphereCollider>();
		footStepCollider.radius = 0.05f;
		footStepCollider.center = Vector3.up;
		footStepCollider.isTrigger = true;
		gameObject.layer = LayerMask.NameToLayer("Audio");
	}
}
