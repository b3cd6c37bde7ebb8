/*
 * Plays per-state effects for the Mob above it: particles, objects, an emission value on a skinned
 * mesh material, and an optional sound. It subscribes to the mob's stateUpdateCallback in Start or
 * OnEnable, with addedHandler preventing a double subscription, and unsubscribes in OnDisable.
 * Each state change turns off the previous state's entry and then turns on the new one. Update
 * pulses the emission while a tween is active.
 */
using UnityEngine;

public class MobStateEffects : MonoBehaviour
{
	[System.Serializable]
	public struct StateEffects
	{
		public Mob.State state;
		public ParticleSystem[] particles;
		public GameObject[] objects;
		public float emission;
		public float emissionTweenRange;
		public float emissionTweenTime;
		public string soundName;
	}
	
	private Mob mob = null;
	private Material material = null;
	
	public StateEffects[] states;
	
	private Mob.State prevState = Mob.State.Normal;

	/// <summary>
	/// OnEnable runs before Start, while mob is still null, so Start makes the first subscription,
	/// preloads the state sounds and applies the current state.
	/// </summary>
	void Start()
	{
		mob = GetComponentInParent<Mob>();

		if (mob)
		{
			if (!addedHandler)
			{
				mob.stateUpdateCallback += OnStateUpdate;
				addedHandler = true;
			}
			
			prevState = mob.CurrentState;
			
			SkinnedMeshRenderer smr = GetComponentInChildren<SkinnedMeshRenderer>();
			// Emission is driven only when the renderer's material exposes _IllumIntensity;
			// otherwise material stays null and only particles, objects and sounds change.
			if( smr && smr.material.HasProperty("_IllumIntensity"))
			{
				material = smr.material;
			}

			for (int i = 0; i < states.Length; ++i)
			{
				if (!string.IsNullOrEmpty(states[i].soundName))
				{
					AR_AudioManager.Instance.AddToSoundEffectsPool(states[i].soundName, Requests.RequestType.SoundEffectBundleDefault);
				}
			}
			
			OnStateUpdate(mob.CurrentState);
		}
	}
	
	private bool tweeningEmission = false;
	private float emissionFrom;
	private float emissionTo;
	private float tweenStart;
	private float tweenTime;
	
	/// <summary>
	/// Swings emission between the two ends, reversing every tweenTime seconds; emission 1, range
	/// 0.5 and time 2 swing between 0.5 and 1.5 every 2 s.
	/// </summary>
	void Update()
	{
		if (tweeningEmission)
		{
			float t = Time.time - tweenStart;
			float d = t / tweenTime;

			material.SetFloat("_IllumIntensity", Mathf.Lerp(emissionFrom, emissionTo, d));
			
			if (d >= 1.0f)
			{
				tweenStart = Time.time;
				float fromHolder = emissionFrom;
				emissionFrom = emissionTo;
				emissionTo = fromHolder;
			}
		}
	}

	private bool addedHandler = false;
	
	void OnEnable()
	{
		if (mob && !addedHandler)
		{
			mob.stateUpdateCallback += OnStateUpdate;
			addedHandler = true;
			OnStateUpdate(mob.CurrentState);
		}
	}
	
	void OnDisable()
	{
		if (mob)
		{
			mob.stateUpdateCallback -= OnStateUpdate;
			addedHandler = false;
		}
		tweeningEmission = false;
	}
	
	private void OnStateUpdate(Mob.State newState)
	{
		UpdateEffects(prevState, false);
		UpdateEffects(newState, true);
		prevState = newState;
	}
	
	/// <summary>
	/// Only the first entry matching the state is applied; emission is set only when turning on,
	/// and any tween is stopped first, so the "off" call always ends the old pulse.
	/// </summary>
	private void UpdateEffects(Mob.State stateToUpdate, bool on)
	{
		tweeningEmission = false;
		
		for( int i = 0 ; i < states.Length ; ++i )
		{
			if( states[i].state == stateToUpdate )
			{
				for( int j = 0 ; j < states[i].particles.Length ; ++j )
				{
					if( states[i].particles[j] != null )
					{
						if( on )
						{
							states[i].particles[j].Play();
						}
						else
						{
							states[i].particles[j].Stop();
						}
					}
				}
				for( int j = 0 ; j < states[i].objects.Length ; ++j )
				{
					if( states[i].objects[j] )
					{
						states[i].objects[j].SetActive(on);
					}
				}
				if( material && on )
				{
					material.SetFloat("_IllumIntensity", states[i].emission);
					if (states[i].emissionTweenRange > 0.0f && states[i].emissionTweenTime > 0.0f)
					{
						tweeningEmission = true;
						// Starting one period back makes the first Update reach d = 1, write the
						// upper value and reverse, so the pulse begins at its top.
						tweenStart = Time.time - states[i].emissionTweenTime;
						tweenTime = states[i].emissionTweenTime;
						// The lower end is clamped at zero, e.g. emission 0.3 with range 0.5
						// pulses between 0 and 0.8.
						emissionFrom = Mathf.Max(0.0f, states[i].emission - states[i].emissionTweenRange);
						emissionTo = states[i].emission + states[i].emissionTweenRange;
					}
				}

				if (!string.IsNullOrEmpty(states[i].soundName))
				{
					if (on)
					{
						AR_AudioManager.Instance.PlaySound(states[i].soundName, this.transform);
					}
					else
					{
						AR_AudioManager.Instance.StopSoundOnTransform(states[i].soundName, this.transform);
					}
				}
				break;
			}
		}
	}
}
