/*
 * Controls one particle system. It can move the system to the Foreground sorting layer, pre-runs
 * it by a random 0–10 s so copies start out of step, and switches emission between 35 and 3.
 */
using UnityEngine;

public class HammerTimeParticleSystem : MonoBehaviour {
	public bool setToForeground;

	private void Start() {
		if(setToForeground) {
			SetToForeground();
		}

		Init();
	}

	public void Init() {
		float s = Random.Range(0f, 10f);
		particleSystem.Simulate(s);
		particleSystem.Play();
	}

	public void IncreaseEmissionRate() {
		particleSystem.emissionRate = 35f;
	}

	public void ReturnEmissionRate() {
		particleSystem.emissionRate = 3f;
	}

	private void SetToForeground() {
		particleSystem.renderer.sortingLayerName = "Foreground";
	}
}
