/*
 * Base for move definitions with XML round-tripping. FromXml accepts only an "m" element, picks a
 * subclass from its "typ" attribute, lets it read key and name, and passes any "a" action nodes to
 * ActionsFromXml. ToXml writes the same attributes and appends whatever ActionsToXml returns. A
 * written move reads back only if TypeAsString returns one of the codes handled in Instantiate.
 */
using System;
using System.Collections.Generic;

namespace Battle
{
	public abstract class BaseMoveDefn
	{
		#region Public Properties

		public string Key { get; set; }
		public string Name { get; set; }

		#endregion Public Properties

		#region Methods

		public abstract string TypeAsString();
		protected virtual void MoveFromXml(XMLNode moveNode)
		{
			if (moveNode == null) return;

			Key = moveNode.GetString("key");
			Name = moveNode.GetTextNode("nam");
		}

		protected virtual void MoveToXml(XMLNode moveNode)
		{
			if (moveNode == null) return;

			moveNode.SetAttribute("typ", TypeAsString());
			moveNode.SetAttribute("key", Key);
			moveNode.AddTextNode("nam", Name);
		}

		protected virtual void ActionsFromXml(List<XMLNode> actionNodes)
		{
		}

		protected virtual List<XMLNode> ActionsToXml()
		{
			return new List<XMLNode>();
		}

		#endregion Methods

		#region Static Methods

		public static BaseMoveDefn FromXml(XMLNode moveNode)
		{
			if (moveNode == null) return null;
			if (moveNode.ElementName != "m") return null;

			var type = moveNode.GetAttribute("typ");
			var move = BaseMoveDefn.Instantiate(type);
			move.MoveFromXml(moveNode);

			var actionNodes = new List<XMLNode>();
			// ActionsFromXml is skipped when there are no "a" children, so subclasses never
			// receive an empty list.
			if (BaseMoveDefn.TryGetActionNodes(moveNode, out actionNodes)) move.ActionsFromXml(actionNodes);

			return move;
		}

		private static BaseMoveDefn Instantiate(string type)
		{
			switch (type)
			{
				case "spn":
					return new SpinnerMoveDefn();
				case "ran":
					return new RandomMoveDefn();
				case "sef":
					return new StatusEffectMoveDefn();
				default:
					// Any other type code throws rather than returning null, so callers of FromXml
					// get an exception for unknown move types.
					throw new ArgumentException("Unknown move type: " + type);
			}
		}

		private static bool TryGetActionNodes(XMLNode moveNode, out List<XMLNode> actionNodes)
		{
			actionNodes = new List<XMLNode>();
			if (moveNode == null) return false;

			actionNodes = moveNode.GetNodesOfType("a");
			return actionNodes.Count > 0;
		}

		protected static XMLNode CreateActionNode(ActionInfo info)
		{
			var actionNode = new XMLNode("a");
			if (info != null) actionNode.AddNode(info.ToXml());
			return actionNode;
		}

		public XMLNode ToXml()
		{
			var moveNode = new XMLNode("m");
			MoveToXml(moveNode);
			var actionNodes = ActionsToXml();
			foreach (var aNode in actionNodes) moveNode.AddNode(aNode);

			return moveNode;
		}

		#endregion Static Methods
	}
}
