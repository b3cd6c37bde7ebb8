/*
 * Plays test battle rounds between two teams of test slots. Start turns each slot into a combatant
 * view controller, keyed by slot. The Play button runs team A's attacks, then team B's. Each team
 * round prepares one visual resolution per attacking slot, waits for all of them to be ready,
 * starts them at staggered times and waits for all of them to end.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Battle;
using Sfs2X.Entities.Data;

public class TestResolutionPlayer : MonoBehaviour
{
	public bool loop = false;
	public TestCombatantTeam Team_A;
	public TestCombatantTeam Team_B;
	public float delayBetweenAttacks = 0.5f;
	private Dictionary<TestCombatantSlot, CombatantViewController> Team_A_Dictionary = new Dictionary<TestCombatantSlot, CombatantViewController>();
	private Dictionary<TestCombatantSlot, CombatantViewController> Team_B_Dictionary = new Dictionary<TestCombatantSlot, CombatantViewController>();

	void Start()
	{
		// With either team empty, both dictionaries stay empty and Play or Die act on nobody.
		if (Team_A.combatants.Count == 0 || Team_B.combatants.Count == 0)
		{
			return;
		}

		Team_A_Dictionary = CreateTeamDictionary(Team_A);
		Team_B_Dictionary = CreateTeamDictionary(Team_B);
	}

	private Dictionary<TestCombatantSlot, CombatantViewController> CreateTeamDictionary(TestCombatantTeam team)
	{
		Dictionary<TestCombatantSlot, CombatantViewController> newDict = new Dictionary<TestCombatantSlot, CombatantViewController>();

		foreach (TestCombatantSlot slot in team.combatants)
		{
			CombatantViewController CVC;

			if (slot.combatantType == TestCombatantSlot.CombatantType.Player)
			{
				// Player slots get a default config for the slot's gender, the body key in the
				// Body slot, and the weapon key in Gauntlet if it starts with GNT, otherwise in
				// Melee.
				AvatarConfig avatarConfig = AvatarConfig.CreateDefault(slot.gender == TestCombatantSlot.Gender.Male ? true : false);
				avatarConfig.itemSlots[AvatarConfig.EquipableSlots.Body] = new Item.UserItem(slot.playerBodyKey.InnerKey, 0);

				string weaponType = slot.playerWeaponKey.InnerKey.Substring(0, 3);
				if (weaponType == "GNT")
				{
					avatarConfig.itemSlots[AvatarConfig.EquipableSlots.Gauntlet] = new Item.UserItem(slot.playerWeaponKey.InnerKey, 0);
				}
				else
				{
					avatarConfig.itemSlots[AvatarConfig.EquipableSlots.Melee] = new Item.UserItem(slot.playerWeaponKey.InnerKey, 0);
				}

				CVC = OfflineCombatantViewController.CreatePlayableCombatant(avatarConfig, slot.transform);
			}
			else
			{
				// NPC slots get a state built from a minimal data object: id 0, the bundle's inner
				// key and an empty behaviour element.
				NonPlayableCombatantState npcState = CreateDebugNpcState(slot.npcBundle.InnerKey);
				CVC = CombatantViewController.CreateNonPlayableCombatant(npcState, slot.transform);
			}

			newDict.Add(slot, CVC);
		}
		return newDict;
	}

	//Quick and dirty go button, do a round
	void OnGUI()
	{
		// Each click starts a new round coroutine.
		if (GUILayout.Button("Play"))
		{
			StartCoroutine(PlayOutRound());
		}

		if (GUILayout.Button("Die"))
		{
			foreach (KeyValuePair<TestCombatantSlot, CombatantViewController> kvp in Team_A_Dictionary)
			{
				kvp.Value.Avatar.PlayAnimation("Die");
			}

			foreach (KeyValuePair<TestCombatantSlot, CombatantViewController> kvp in Team_B_Dictionary)
			{
				kvp.Value.Avatar.PlayAnimation("Die");
			}
		}
	}

	IEnumerator PlayOutRound()
	{
		//Team A attacks
		yield return StartCoroutine(PlayOutTeamRound(Team_A_Dictionary, Team_B_Dictionary));

		//Team B attacks
		yield return StartCoroutine(PlayOutTeamRound(Team_B_Dictionary, Team_A_Dictionary));

		// A looping round starts the next round as a new coroutine once both teams have finished.
		if (loop)
		{
			StartCoroutine(PlayOutRound());
		}
	}

	IEnumerator PlayOutTeamRound(Dictionary<TestCombatantSlot, CombatantViewController> team, Dictionary<TestCombatantSlot, CombatantViewController> otherTeam)
	{
		List<VisualResolutionPlayer> teamResolutionPlayers = new List<VisualResolutionPlayer>();
		List<CombatantViewController> teamList = team.Values.ToList();
		List<CombatantViewController> otherTeamList = otherTeam.Values.ToList();

		foreach (TestCombatantSlot slot in team.Keys)
		{
			// Slots that do not attack or have no target add nothing; a target is looked up in the
			// other team first, then in the attacker's own team.
			if (!slot.attack || slot.mainTarget == null)
			{
				continue;
			}

			CombatantViewController target;
			//Find out if the target slot is in the other team.
			if (otherTeam.ContainsKey(slot.mainTarget))
			{
				target = otherTeam[slot.mainTarget];
				
			}
			//Otherwise check to see if the target is in the original team
			else if (team.ContainsKey(slot.mainTarget))
			{
				target = team[slot.mainTarget];
			}
			else
			{
				//No target
				continue;
			}

			//Note that if there is no target, nothing happens
			MoveCombatants combatants = new MoveCombatants(team[slot], teamList, target, otherTeamList);
			MoveRecord move = MoveRecord.DEBUG_CreateWithVisuals(slot.resolution.resolution);
			teamResolutionPlayers.Add(new VisualResolutionPlayer(combatants, move, true));
		}

		foreach (VisualResolutionPlayer myPlayer in teamResolutionPlayers)
		{
			// All players start getting ready together, and the next loop waits until every one of
			// them reports Ready.
			StartCoroutine(myPlayer.GetReadyCoroutine(30));
		}

		foreach (VisualResolutionPlayer myPlayer in teamResolutionPlayers)
		{
			while (!myPlayer.Ready)
			{
				yield return 0;
			}
		}

		// Starts are staggered: three attackers with a 0.5 second delay start at 0, 0.5 and 1.0
		// seconds, and the round waits another 0.5 seconds after the last start.
		foreach (VisualResolutionPlayer myPlayer in teamResolutionPlayers)
		{
			StartCoroutine(myPlayer.Play(30));
			yield return new WaitForSeconds(delayBetweenAttacks);
		}

		// The team round ends only when the slowest resolution has ended.
		foreach (VisualResolutionPlayer myPlayer in teamResolutionPlayers)
		{
			while (!myPlayer.Ended)
			{
				yield return 0;
			}
		}
	}

	private static NonPlayableCombatantState CreateDebugNpcState(string innerKey)
	{
		ISFSObject data = new SFSObject();
		data.PutInt("id", 0);
		data.PutUtfString("npcKey", innerKey);
		data.PutUtfString("behaviour", "<behaviour/>");
		return new NonPlayableCombatantState(data);
	}
}
