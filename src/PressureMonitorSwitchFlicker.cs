/*
 * Pulses _Bright on each renderer's shared material from two clamped sine waves, affecting every
 * object sharing those materials.
 */
using UnityEngine;

public class PressureMonitorSwitchFlicker : MonoBehaviour
{
	public Renderer[] flickerRenderer;

	void Update()
	{
		float flickerSpeed1 = 14;
		float flickerSpeed2 = 6.28f;

		// Each wave contributes 0 to 0.25, so _Bright ranges 0 to 2.5.
		float x1 = Mathf.Clamp(Mathf.Sin(Time.time * flickerSpeed1), 0, 0.5f) * 0.5f;
		float x2 = Mathf.Clamp(Mathf.Sin(Time.time * flickerSpeed2), 0, 0.5f) * 0.5f;

		for (int i=0; i<flickerRenderer.Length; ++i)
		{
			if (flickerRenderer[i] == null || flickerRenderer[i].sharedMaterial == null)
				continue;

			flickerRenderer[i].sharedMaterial.SetFloat("_Bright", (x1+x2)*5);
		}
	}
}
