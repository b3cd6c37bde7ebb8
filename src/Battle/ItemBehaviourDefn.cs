using System.Collections.Generic;

namespace Battle
{
	/// <summary>
	/// What an item does in battle: the spinner move of its "behaviour" node, of which the normal and
	/// special actions are shown and used.
	/// </summary>
	public class ItemBehaviourDefn : BaseBehaviourDefn
	{
		#region Public Properties

		public ActionInfo NormalAction { get; private set; }
		public ActionInfo SpecialAction { get; private set; }

		#endregion Public Properties

		#region Methods

		/// <summary>
		/// Moves of another type carry no normal or special action and are skipped. With several
		/// spinner moves the last one counts.
		/// </summary>
		protected override void MovesFromXml(List<XMLNode> moveNodes)
		{
			foreach (XMLNode moveNode in moveNodes)
			{
				SpinnerMoveDefn move = BaseMoveDefn.FromXml(moveNode) as SpinnerMoveDefn;
				if (move == null) continue;

				NormalAction = move.NormalAction.Info;
				SpecialAction = move.SpecialAction.Info;
			}
		}

		#endregion Methods
	}
}
