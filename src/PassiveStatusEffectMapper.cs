/*
 * Exposes a serialised list of passive status effects on a GameObject.
 */
using UnityEngine;
using System.Collections.Generic;

public class PassiveStatusEffectMapper : MonoBehaviour
{
	public List<PassiveStatusEffect> passiveStatusEffects;
}
