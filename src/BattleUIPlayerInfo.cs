/*
 * Fills a combatant info panel with name, level, status effects and health. The level shows only
 * for players with a positive level, and the descriptor label is optional.
 */
using Battle;
using UnityEngine;

public class BattleUIPlayerInfo : UIGamePanel
{
	public UILabel Title;
	public UILabel Descriptor, PlayerLevel;
	public BattleUIStatusController StatusController;
	[SerializeField]
	GameObject levelParent;
	public BattleUIHealthBar HealthBar;

	public void Create(CombatantViewController c)
	{
		if (c.IsPlayer)
		{
			// A player at level 0 or below has the level group hidden, when it is assigned, and
			// PlayerLevel's text is left unchanged.
			if (c.CurrentLevel <= 0)
			{
				if (levelParent)
					levelParent.SetActive(false);
			}
			else
				this.PlayerLevel.text = c.CurrentLevel.ToString();
		}
		else
			this.PlayerLevel.text = string.Empty;
		this.StatusController.AddStatusEffects(c.StatusEffects);

		this.Title.text = c.CombatantName;
		if (Descriptor)
		{
			this.Descriptor.text = c.CombatantName;
		}
		this.HealthBar.Create(c.currentHealth, c.maxHealth);
	}
}
