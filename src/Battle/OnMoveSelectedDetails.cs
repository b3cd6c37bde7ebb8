using Item;

namespace Battle
{
	/// <summary>
	/// What BattleRoomLogic.OnMoveSelected tells its subscribers: the move, the item it comes from
	/// and the combatant it is aimed at.
	/// </summary>
	public class OnMoveSelectedDetails
	{
		public readonly BaseMoveDefn move;
		public readonly ItemDefn item;
		public readonly CombatantViewController target;

		public OnMoveSelectedDetails(BaseMoveDefn move, ItemDefn item, CombatantViewController target)
		{
			this.move = move;
			this.item = item;
			this.target = target;
		}
	}
}
