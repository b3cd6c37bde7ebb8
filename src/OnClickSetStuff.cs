using UnityEngine;

public class OnClickSetStuff : MonoBehaviour
{
	public bool toggle;

	private void Start()
	{
	}

	private void Update()
	{
		if (this.toggle)
		{
			// Ticking toggle in the inspector recolors the shared material once, which affects
			// every renderer using it, and then clears the toggle.
			base.renderer.sharedMaterial.SetColor("_lightColor", Color.green);
			this.toggle = false;
		}
	}

	private void OnClick()
	{
		// Using .material gives this renderer its own copy, so only this object turns green.
		base.renderer.material.SetColor("_lightColor", Color.green);
	}
}
