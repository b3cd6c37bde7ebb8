/*
 * Holds a Mob reference on a scene object, with no behaviour.
 */
using UnityEngine;

public class BattleIndicator : MonoBehaviour
{
	public Mob mob;
}
