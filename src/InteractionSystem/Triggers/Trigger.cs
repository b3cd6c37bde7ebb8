using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using InteractionSystem.Actions;
using InteractionSystem.Conditions;

namespace InteractionSystem
{
	namespace Triggers
	{
		/// <summary>
		/// Base of every prop trigger. When fired, and every Condition on its object is met, it runs
		/// TriggerImpl and then the actions on its object and its children (see Owns), lowest Weight
		/// first, each waiting for the one before to finish.
		/// </summary>
		public abstract class Trigger : MonoBehaviour
		{
			/// <summary>
			/// True when the last firing came while the prop's state machine was still initialising
			/// (e.g. a start trigger of the state a prop was loaded in).
			/// </summary>
			public bool TriggeredDuringInitialisation { get; private set; }

			public bool ConditionsMet
			{
				get
				{
					Condition[] conditions = GetComponents<Condition>();
					for (int i = 0; i < conditions.Length; i++)
					{
						if (!conditions[i].ConditionMet)
							return false;
					}
					return true;
				}
			}

			public void TriggerActions(InteractionContext context)
			{
				if (!enabled || !gameObject.activeInHierarchy)
					return;

				if (!ConditionsMet)
					return;

				PropStateMachine stateMachine = NGUITools.FindInParents<PropStateMachine>(gameObject);
				TriggeredDuringInitialisation = stateMachine != null && !stateMachine.IsInitialised;

				TriggerImpl(context);

				List<Action> actions = new List<Action>();
				foreach (Action action in GetComponentsInChildren<Action>())
				{
					if (action.enabled && Owns(action))
						actions.Add(action);
				}
				if (actions.Count == 0)
					return;

				// Stable sort: equal weights keep their order in the hierarchy.
				List<Action> ordered = new List<Action>();
				foreach (Action action in actions)
				{
					int index = ordered.Count;
					while (index > 0 && ordered[index - 1].Weight > action.Weight)
						index--;
					ordered.Insert(index, action);
				}

				StartCoroutine(RunActions(ordered, context));
			}

			/// <summary>
			/// An action belongs to the triggers of the nearest object (its own or above) holding a
			/// trigger; a TriggerRealtime only re-fires the actions on its own object.
			/// </summary>
			bool Owns(Action action)
			{
				if (this is TriggerRealtime)
					return action.gameObject == gameObject;

				for (Transform t = action.transform; t != null; t = t.parent)
				{
					foreach (Trigger trigger in t.GetComponents<Trigger>())
					{
						if (!(trigger is TriggerRealtime))
							return t == transform;
					}
				}
				return false;
			}

			protected virtual void TriggerImpl(InteractionContext context = null)
			{
			}

			IEnumerator RunActions(List<Action> actions, InteractionContext context)
			{
				foreach (Action action in actions)
				{
					if (action == null)
						continue;

					while (!action.IsReady)
						yield return null;

					action.DoAction(context);

					while (action != null && !(action.IsFinished && action.ReadyToEnqueue))
						yield return null;
				}
			}
		}
	}
}
