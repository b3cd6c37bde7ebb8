using UnityEngine;

namespace InteractionSystem.Conditions
{
	/// <summary>
	/// Sits beside a trigger; the trigger fires only while every condition on its object is met.
	/// The condition lines use ConditionManager's form, one call per line, e.g.
	/// IsPropInState("NML_Room.PRP_Door", "Open").
	/// </summary>
	public class Condition : MonoBehaviour
	{
		public string conditions = string.Empty;

		public virtual bool ConditionMet
		{
			get
			{
				if (string.IsNullOrEmpty(conditions))
					return true;

				return ConditionManager.Instance.CheckConditions(conditions);
			}
		}
	}
}
