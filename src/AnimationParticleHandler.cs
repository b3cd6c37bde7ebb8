using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the components that play a character's particle systems from its animation events;
/// Particles lists them in the order the events' index refers to.
/// </summary>
public class AnimationParticleHandler : MonoBehaviour
{
	public List<ParticleSystem> Particles = new List<ParticleSystem>();
}
