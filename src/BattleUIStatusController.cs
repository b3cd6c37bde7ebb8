using System.Collections.Generic;
using Battle;
using UnityEngine;

/// <summary>
/// The list of a combatant's status effects in its info panel: one entry per effect, made from
/// the entry prefab, with the effect's name, what it does and the rounds it has left.
/// </summary>
public class BattleUIStatusController : MonoBehaviour
{
	public GameObject statusEntryPrefab;
	public UIGrid grid;
	public UILabel noEffectsLabel;

	/// <summary>
	/// Replaces the entries shown before.
	/// </summary>
	public void AddStatusEffects(IEnumerable<BaseStatusEffect> statusEffects)
	{
		GameObject parent = grid ? grid.gameObject : gameObject;
		// Taken off the grid at once, as Destroy waits for the frame's end.
		for (int i = parent.transform.childCount - 1; i >= 0; i--)
		{
			Transform oldEntry = parent.transform.GetChild(i);
			oldEntry.parent = null;
			Destroy(oldEntry.gameObject);
		}

		int count = 0;
		if (statusEffects != null && statusEntryPrefab)
		{
			foreach (BaseStatusEffect effect in statusEffects)
			{
				if (effect == null) continue;

				GameObject entry = NGUITools.AddChild(parent, statusEntryPrefab);
				entry.name = effect.Type.ToString();
				UILabel label = entry.GetComponentInChildren<UILabel>();
				if (label) label.text = effect.Type + ": " + effect.GetDescription() + " (" + effect.RoundsLeft + " rounds left)";
				UISprite icon = entry.GetComponentInChildren<UISprite>();
				if (icon) icon.spriteName = effect.Type.ToString();
				count++;
			}
		}

		if (noEffectsLabel) noEffectsLabel.gameObject.SetActive(count == 0);
		if (grid) grid.Reposition();
	}
}
