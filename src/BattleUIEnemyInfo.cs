/*
 * Fills an enemy info panel from a combatant view: the name, descriptions of the normal and
 * special moves (in enemy heal colours, with their charge counts), status effects, health, and a
 * text block listing passive traits.
 */
using Battle;
using UnityEngine;

public class BattleUIEnemyInfo : UIGamePanel
{
	public BattleUIAttackDescription StandardAttackDescription;
	public BattleUIAttackDescription SpecialAttackDescription;
	public BattleUIStatusController StatusController;
	public BattleUIHealthBar HealthBar;
	public UILabel Title, Descriptor;

	public void Create(CombatantViewController c)
	{
		this.Title.text = c.CombatantName;
		this.StandardAttackDescription.Create(c.NpcBehaviour.NormalAction, c.NpcBehaviour.NormalMove.Name, true, c.NpcBehaviour.NormalMove.Charge);
		this.SpecialAttackDescription.Create(c.NpcBehaviour.SpecialAction, c.NpcBehaviour.SpecialMove.Name, true, c.NpcBehaviour.SpecialMove.Charge);
		this.StatusController.AddStatusEffects(c.StatusEffects);
		this.HealthBar.Create(c.currentHealth, c.maxHealth);
		// Cleared first so that a repeated Create does not append to old text. Each trait line
		// appears only when its value is positive or its flag is set.
		this.Descriptor.text = string.Empty;
		if (c.NpcArmorValue > 0) this.Descriptor.text += "Armor: Blocks hits under " + c.NpcArmorValue + " damage.\n";
		if (c.NpcDodgeValue > 0) this.Descriptor.text += "Dodge: Evades hits over " + c.NpcDodgeValue + " damage.\n";
		if (c.NpcHasRage) this.Descriptor.text += "Rage: Will become more enraged each time it is damaged.\n";
	}
}
