/*
 * Builds an offline battle combatant from the OfflineCombatant prefab in Resources and dresses it
 * as a player. CreatePlayableCombatant returns at once while a coroutine asks the avatar to change
 * to the given config, polls its Ready flag once per frame, and only then builds the animator
 * controller.
 */
using System.Collections;
using UnityEngine;

namespace Battle
{
	public class OfflineCombatantViewController : CombatantViewController
	{
		private static OfflineCombatantViewController CreateCombatant(Transform parent)
		{
			GameObject newCombVC = Instantiate(Resources.Load("Prefabs/OfflineCombatant")) as GameObject;

			// With no parent, the new object keeps the prefab's own world placement.
			if (parent)
			{
				newCombVC.transform.parent = parent;
				newCombVC.transform.localPosition = Vector3.zero;
				newCombVC.transform.localRotation = Quaternion.identity;
			}

			OfflineCombatantViewController result = newCombVC.GetComponent<OfflineCombatantViewController>();

			return result;
		}

		public static OfflineCombatantViewController CreatePlayableCombatant(AvatarConfig avatarConfig, Transform parent)
		{
			OfflineCombatantViewController viewController = CreateCombatant(parent);
			viewController.InitialisePlayer(avatarConfig);
			return viewController;
		}

		void InitialisePlayer(AvatarConfig avatarConfig)
		{
			StartCoroutine(InitialisePlayerCoroutine(avatarConfig));
		}

		IEnumerator InitialisePlayerCoroutine(AvatarConfig avatarConfig)
		{
			Avatar.ChangePc(avatarConfig);

			while (!Avatar.Ready)
			{
				yield return null;
			}

			Avatar.CreateAnimatorController();
		}
	}
}
