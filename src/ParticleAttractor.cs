using UnityEngine;

/// <summary>
/// The point reward particles fly to. The particles burst out for attractDelay seconds, then take
/// attractDuration seconds to be pulled in; after that the attraction is finished and the
/// ParticleController removes the effect.
/// </summary>
public class ParticleAttractor : MonoBehaviour
{
	public float attractDelay = 0.5f;
	public float attractDuration = 1f;

	private float startTime = -1f;

	void Start()
	{
		startTime = Time.time;
	}

	public bool FinishedAttracting
	{
		get
		{
			return startTime >= 0f && Time.time - startTime >= attractDelay + attractDuration;
		}
	}
}
