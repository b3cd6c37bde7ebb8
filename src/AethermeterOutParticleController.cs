using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The aether drawn out of the HUD meter: one orb per SpawnParticle, all flying to the current
/// target (the cursor). SuckParticlesIntoPoint sends them to where the aether was given, and each
/// orb is removed as it arrives there.
/// </summary>
public class AethermeterOutParticleController : MonoBehaviour
{
	public GameObject particlePrefab;

	public float minHeading = 45f;
	public float maxHeading = 135f;
	public float minSpeed = 5f;
	public float maxSpeed = 10f;
	public float angularSpeed = 4f;
	public float oscMagnitude = 2f;
	public float oscFrequency = 8f;

	private readonly List<AetherOutParticle> particles = new List<AetherOutParticle>();
	private Vector3 target;
	private bool sucking;

	/// <summary>Removes every orb; the next draw starts afresh.</summary>
	public void Reset()
	{
		foreach (AetherOutParticle p in particles)
		{
			if (p)
			{
				Destroy(p.gameObject);
			}
		}
		particles.Clear();
		sucking = false;
	}

	public void SpawnParticle()
	{
		if (particlePrefab == null)
		{
			return;
		}

		GameObject go = Instantiate(particlePrefab) as GameObject;
		go.transform.parent = transform;
		go.transform.position = transform.position;

		AetherOutParticle p = go.GetComponent<AetherOutParticle>();
		p.Initialize(minSpeed, Random.Range(minHeading, maxHeading), Random.Range(minSpeed, maxSpeed), angularSpeed, oscMagnitude, oscFrequency);
		p.UpdateTarget(target);
		particles.Add(p);
	}

	public void UpdateTarget(Vector3 position)
	{
		target = position;
		foreach (AetherOutParticle p in particles)
		{
			if (p)
			{
				p.UpdateTarget(position);
			}
		}
	}

	public void SuckParticlesIntoPoint(Vector3 position)
	{
		UpdateTarget(position);
		sucking = true;
	}

	void Update()
	{
		if (!sucking)
		{
			return;
		}

		for (int i = particles.Count - 1; i >= 0; i--)
		{
			if (!particles[i] || particles[i].Arrived)
			{
				if (particles[i])
				{
					Destroy(particles[i].gameObject);
				}
				particles.RemoveAt(i);
			}
		}

		if (particles.Count == 0)
		{
			sucking = false;
		}
	}
}
