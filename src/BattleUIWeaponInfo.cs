using Battle;
using Item;
using UnityEngine;

/// <summary>
/// What a weapon does in battle, shown in the item description: its normal and special actions.
/// </summary>
public class BattleUIWeaponInfo : UIGamePanel
{
	public UILabel Title;
	public BattleUIAttackDescription NormalAttackDescription;
	public BattleUIAttackDescription SpecialAttackDescription;

	/// <summary>
	/// An item without battle behaviour shows only its name.
	/// </summary>
	public void Create(UserItem item)
	{
		if (item == null || item.defn == null) return;

		if (Title) Title.text = item.defn.name;

		ItemBehaviourDefn behaviour = item.defn.BattleBehaviour;
		bool hasActions = behaviour != null && behaviour.NormalAction != null && behaviour.SpecialAction != null;
		NormalAttackDescription.gameObject.SetActive(hasActions);
		SpecialAttackDescription.gameObject.SetActive(hasActions);
		if (!hasActions) return;

		NormalAttackDescription.Create(behaviour.NormalAction, "Normal", false);
		SpecialAttackDescription.Create(behaviour.SpecialAction, "Special", false);
	}
}
