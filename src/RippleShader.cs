/*
 * Pushes the inspector level and shake values to the target renderer's material every frame.
 */
using UnityEngine;

public class RippleShader : MonoBehaviour
{
	public Renderer target;

	[Range(0.0f, 1.0f)]
	public float shakeAmount;

	[Range(0.0f, 1.0f)]
	public float level = 0.5f;

	void Update()
	{
		target.material.SetFloat("_Level", level);
		target.material.SetFloat("_Shake", shakeAmount);
	}
}
