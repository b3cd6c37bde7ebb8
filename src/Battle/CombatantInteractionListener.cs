using System;
using Item;
using UnityEngine;

namespace Battle
{
	/// <summary>
	/// Sits on a combatant and takes the local player's input on it (NGUI OnClick/OnDrop). With an
	/// inventory item selected: aether heals an ally, a weapon's battle move is used on the
	/// combatant. With nothing selected, the combatant's info panel opens. Aether let go over it from
	/// the aether meter heals an ally too.
	/// </summary>
	public class CombatantInteractionListener : MonoBehaviour, IAetherConsumerMB
	{
		private const string AetherKey = "CUR_Aether";

		private CombatantViewController controller;
		private Action<BaseMoveDefn, ItemDefn, CombatantViewController> onMoveSelected;
		private Func<float, float> onAetherHeal;

		public void Initialise(CombatantViewController controller, Action<BaseMoveDefn, ItemDefn, CombatantViewController> onMoveSelected, Func<float, float> onAetherHeal)
		{
			this.controller = controller;
			this.onMoveSelected = onMoveSelected;
			this.onAetherHeal = onAetherHeal;
		}

		void OnClick()
		{
			if (controller == null) return;

			if (InventoryPanelTouchManager.Instance.IsItemSelected)
			{
				UseSelectedItem();
			}
			else if (controller.IsPlayer || controller.IsAlly)
			{
				UIGamePanelManager.Instance.Show<BattleUIPlayerInfo>().Create(controller);
			}
			else
			{
				UIGamePanelManager.Instance.Show<BattleUIEnemyInfo>().Create(controller);
			}
		}

		void OnDrop(GameObject go)
		{
			if (controller == null || !InventoryPanelTouchManager.Instance.IsItemSelected) return;

			UseSelectedItem();
		}

		/// <summary>
		/// The aether meter's aether heals an ally still standing; what the heal does not use goes
		/// back to the meter.
		/// </summary>
		public bool TryConsumeAether(float aetherAmount, out float amountLeftover, out bool needToUpdateAether)
		{
			amountLeftover = aetherAmount;
			needToUpdateAether = false;
			if (controller == null || !controller.IsAlly || !controller.IsAlive || onAetherHeal == null || aetherAmount <= 0f) return false;

			amountLeftover = onAetherHeal(aetherAmount);
			needToUpdateAether = true;
			return true;
		}

		/// <summary>
		/// Nothing happens to the dead, nor for an item that is neither aether nor a weapon with a
		/// battle move; the item then stays selected.
		/// </summary>
		private void UseSelectedItem()
		{
			if (!controller.IsAlive) return;

			var selected = InventoryPanelTouchManager.Instance.SelectedItem;
			if (selected == null || selected.UIUserItem == null || selected.UIUserItem.UserItem == null) return;

			UserItem userItem = selected.UIUserItem.UserItem;
			ItemDefn item = userItem.defn;
			if (item == null) return;

			if (item.key == AetherKey)
			{
				// Aether only heals one's own side.
				if (!controller.IsAlly || onAetherHeal == null || userItem.Count <= 0) return;

				onAetherHeal(userItem.Count);
				InventoryPanelTouchManager.Instance.Deselect();
				return;
			}

			BaseMoveDefn move = GetBattleMove(item);
			if (move == null || onMoveSelected == null) return;

			onMoveSelected(move, item, controller);
		}

		/// <summary>
		/// The first move ("m") of the item's "behaviour" node.
		/// </summary>
		private static BaseMoveDefn GetBattleMove(ItemDefn item)
		{
			if (item.BattleBehaviour == null) return null;

			XMLNode behaviourNode = item.details.GetFirstNodeOfType("behaviour");
			if (behaviourNode == null) return null;

			return BaseMoveDefn.FromXml(behaviourNode.GetFirstNodeOfType("m"));
		}
	}
}
