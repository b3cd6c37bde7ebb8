using System.Collections.Generic;

namespace Battle
{
	/// <summary>
	/// What an NPC does in battle, read from its "behaviour" node: its "ran"dom moves, of which the
	/// one needing the least charge is its normal move and the one needing the most its special
	/// move. Each move's action shown to the player is its likeliest one.
	/// </summary>
	public class NpcBehaviourDefn : BaseBehaviourDefn
	{
		#region Public Properties

		public RandomMoveDefn NormalMove { get; private set; }
		public RandomMoveDefn SpecialMove { get; private set; }

		public ActionInfo NormalAction
		{
			get { return LikeliestAction(NormalMove); }
		}

		public ActionInfo SpecialAction
		{
			get { return LikeliestAction(SpecialMove); }
		}

		#endregion Public Properties

		#region Methods

		/// <summary>
		/// Moves of another type are skipped. With one move, it is both the normal and the special
		/// move; of moves with equal charge the first counts.
		/// </summary>
		protected override void MovesFromXml(List<XMLNode> moveNodes)
		{
			foreach (XMLNode moveNode in moveNodes)
			{
				RandomMoveDefn move = BaseMoveDefn.FromXml(moveNode) as RandomMoveDefn;
				if (move == null) continue;

				if (NormalMove == null || move.Charge < NormalMove.Charge) NormalMove = move;
				if (SpecialMove == null || move.Charge > SpecialMove.Charge) SpecialMove = move;
			}
		}

		/// <summary>
		/// The action with the greatest odds; of equal odds the one with the lowest currency type.
		/// </summary>
		private static ActionInfo LikeliestAction(RandomMoveDefn move)
		{
			if (move == null) return null;

			ActionInfo info = null;
			int bestOdds = int.MinValue;
			int bestType = int.MaxValue;
			foreach (KeyValuePair<int, RandomMoveDefn.Action> kvp in move.Actions)
			{
				if (kvp.Value.OddsRatio > bestOdds || (kvp.Value.OddsRatio == bestOdds && kvp.Key < bestType))
				{
					bestOdds = kvp.Value.OddsRatio;
					bestType = kvp.Key;
					info = kvp.Value.Info;
				}
			}
			return info;
		}

		#endregion Methods
	}
}
