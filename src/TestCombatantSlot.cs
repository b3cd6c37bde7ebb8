/*
 * Marks a test combatant position. TestResolutionPlayer reads the NPC bundle for NPC slots and the
 * body, weapon and gender for Player slots, plus attack, mainTarget and resolution.
 */
using UnityEngine;
using Battle;
using Bundles;

public class TestCombatantSlot : MonoBehaviour
{
	public enum CombatantType { Player, NPC }
	public enum Gender { Male, Female}
	public TestCombatantSlot mainTarget;

	public bool displayGizmos = true;
	public CombatantType combatantType = CombatantType.NPC;
	public bool attack;

	public VisualResolutionAsset resolution;

	//Combatant stuff
	public BundleKey npcBundle;
	public BundleKey playerBodyKey;
	public BundleKey playerWeaponKey;
	public Gender gender;
}
