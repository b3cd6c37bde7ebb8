/*
 * Shows health as a fraction of a sprite's fill, with a current/max label written when the bar is
 * created.
 */
using UnityEngine;

public class BattleUIHealthBar : MonoBehaviour {

	public UISprite HealthBar;
	public UILabel HealthLabel;
	public float currentHealth;
	public float maxHealth;

	public void Create(int current, int max)
	{
		currentHealth = current;
		maxHealth = max;

		HealthBar.fillAmount = currentHealth/maxHealth;
		HealthLabel.text = currentHealth + "/" + maxHealth;
	}

	public void UpdateHealth(int Health)
	{
		currentHealth = Health;
		// Only the fill is updated here; the label keeps the text set by Create. Example: 30 of
		// 120 gives a fill of 0.25.
		HealthBar.fillAmount = currentHealth/maxHealth;
	}
}
