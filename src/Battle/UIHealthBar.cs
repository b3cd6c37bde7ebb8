using UnityEngine;

namespace Battle
{
	/// <summary>
	/// A combatant's bar over its head: name, health fill (and label), NPC charges, and the places
	/// where its damage numbers and status results pop up. Allies and enemies get their own colour.
	/// </summary>
	public class UIHealthBar : MonoBehaviour
	{
		public UILabel Name;
		public UISprite HealthFill;
		public UILabel HealthLabel;
		public BattleUICharging Charging;
		public BattleUIResultantController ResultantController;
		public BattleUIDamageNumbersController DamageNumbersController;
		public DrawWorldToGUI Follow;
		public Color allyColour = Color.green;
		public Color enemyColour = Color.red;

		private CombatantViewController combatant;

		public void Initialise(CombatantViewController combatant, bool isAlly)
		{
			this.combatant = combatant;

			if (Name) Name.text = combatant.CombatantName;
			if (HealthFill) HealthFill.color = isAlly ? allyColour : enemyColour;
			if (Follow) Follow.WorldTarget = combatant.transform;
			// Only NPCs charge their special move.
			if (Charging) Charging.gameObject.SetActive(!combatant.IsPlayer);

			Refresh();
		}

		void Update()
		{
			Refresh();
		}

		/// <summary>
		/// Before the first health update the combatant has 0 of 0 health; the bar then shows full.
		/// </summary>
		private void Refresh()
		{
			if (combatant == null) return;

			float fill = combatant.maxHealth > 0 ? Mathf.Clamp01(combatant.TweenedHealthPercent) : 1f;
			if (HealthFill) HealthFill.fillAmount = fill;
			if (HealthLabel) HealthLabel.text = combatant.currentHealth + "/" + combatant.maxHealth;
			if (Charging && !combatant.IsPlayer && combatant.NpcTotalChargeValue > 0)
			{
				Charging.SetCharges(combatant.NpcCurrentChargeValue, combatant.NpcTotalChargeValue);
			}
		}
	}
}
