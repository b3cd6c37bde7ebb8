/*
 * Keeps the attached Light off for delay seconds, on for duration seconds, then off again, using a
 * Start coroutine.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Light))]
public class ParticleLight : MonoBehaviour 
{
	private Light light;
	public float delay;
	public float duration;

	IEnumerator Start () 
	{
		light = GetComponent<Light>();
		light.enabled = false;

		yield return new WaitForSeconds(delay);

		light.enabled = true;

		yield return new WaitForSeconds(duration);

		light.enabled = false;
	}
}
