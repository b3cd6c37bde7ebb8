/*
 * Base for behaviour definitions read from XML. FromXml creates the concrete type and lets it read
 * its own node first. It then hands every "m" child to MovesFromXml so the subclass can parse its
 * moves.
 */
using System.Collections.Generic;

namespace Battle
{
	public abstract class BaseBehaviourDefn
	{
		#region Public Methods

		public static T FromXml<T>(XMLNode behaviourNode) where T : BaseBehaviourDefn, new()
		{
			if (behaviourNode == null) return null;

			var behaviour = new T();
			behaviour.BehaviourFromXml(behaviourNode);

			var moveNodes = behaviourNode.GetNodesOfType("m");
			behaviour.MovesFromXml(moveNodes);

			return behaviour;
		}

		#endregion Public Methods

		#region Methods

		protected virtual void BehaviourFromXml(XMLNode behaviourNode)
		{
		}

		protected abstract void MovesFromXml(List<XMLNode> moveNodes);

		#endregion Methods
	}
}
