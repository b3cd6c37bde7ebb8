/*
 * Rebuilds its combatant list on every Update, in the editor too, from all TestCombatantSlot
 * components on this object and its active children, so the list follows the hierarchy.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class TestCombatantTeam : MonoBehaviour 
{
	public List<TestCombatantSlot> combatants = new List<TestCombatantSlot>();

	void Update()
	{
		combatants = AssignTeamMembers();
	}

	private List<TestCombatantSlot> AssignTeamMembers()
	{
		List<TestCombatantSlot> returnList = new List<TestCombatantSlot>();
		TestCombatantSlot[] combatants = GetComponentsInChildren<TestCombatantSlot>();

		foreach (TestCombatantSlot com in combatants)
		{
			returnList.Add(com);
		}

		return returnList;
	}
}
