/*
 * Plays and stops a list of particle systems by index or all together, and can drive them from a
 * list of flags.
 */
using UnityEngine;
using System.Collections.Generic;

public class NPCParticleHolder : MonoBehaviour 
{
	public List<ParticleSystem> particleList;

	public void Play(int index)
	{
		particleList[index].Play();
	}

	public void Stop(int index)
	{
		particleList[index].Stop();
	}

	public void StopAll()
	{
		foreach(ParticleSystem sys in particleList)
		{
			sys.Stop();
		}
	}

	public void PlayAll()
	{
		foreach(ParticleSystem sys in particleList)
		{
			sys.Play();
		}
	}

	public void SetActiveFromValues(List<bool> values)
	{
		// Pairs flags with systems by index up to the shorter list; null systems are skipped, true
		// plays and false stops.
		for(int valueIndex = 0; valueIndex < values.Count && valueIndex < particleList.Count; ++valueIndex)
		{
			if(particleList[valueIndex] == null)
				continue;
	
			if(values[valueIndex])
			{
				Play(valueIndex);
			}
			else if(!values[valueIndex])
			{
				Stop(valueIndex);
			}
		}
	}
}
