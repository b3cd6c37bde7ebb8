/*
 * Lowers Time.timeScale to minTimeScale, then resets it to 1 at once or ramps it back up, and
 * destroys itself at 1; the ramps use scaled deltaTime, so they slow as time slows.
 */
using UnityEngine;

public class VFX_SlowMotion : MonoBehaviour {

	public bool returnToNormal;
	public bool instantReturn = true;
	public float timescale = 1f;
	public float timeVariationSpeed = 2f;
	public float minTimeScale = 0.33f;

	void Start () {

	}
	
	void Update () {
	if (returnToNormal==false)
	{
		timescale -= Time.deltaTime*timeVariationSpeed;
		if (timescale < minTimeScale)
		{
			timescale = minTimeScale;
			returnToNormal = true;
		}
	}
	else if (instantReturn)
	{
		timescale = 1;
	}
	else
	{
				timescale+= Time.deltaTime*timeVariationSpeed;
		if (timescale >= 1f)
		{
			timescale = 1f;

		}
	}
		
		Time.timeScale = timescale;
	if (returnToNormal && timescale>=1f)
	{
		Destroy(gameObject);
	}
	}
}
