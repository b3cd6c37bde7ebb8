using UnityEngine;

namespace InteractionSystem.Actions
{
	/// <summary>
	/// Base of every prop action. A Trigger runs the actions below it one after another:
	/// it waits until an action IsReady, runs it (PreAction, then DoActionImpl), and moves on
	/// once it IsFinished and is ReadyToEnqueue. Lower Weight runs first.
	/// </summary>
	public abstract class Action : MonoBehaviour
	{
		public int Weight = 0;

		private float startTime = 0.0f;

		public void DoAction(InteractionContext context)
		{
			string errors = ValidityErrors;
			if (!string.IsNullOrEmpty(errors))
			{
				Debug.LogWarning("[Action] " + GetType().Name + " on " + gameObject.name + " is not set up correctly:" + errors);
			}

			PreAction();
			startTime = Time.time;
			DoActionImpl(context);
		}

		protected virtual void PreAction()
		{
		}

		protected abstract void DoActionImpl(InteractionContext context);

		/// <summary>
		/// Seconds the action takes once started; zero finishes at once.
		/// </summary>
		protected virtual float TimeToComplete
		{
			get { return 0.0f; }
		}

		public virtual bool IsFinished
		{
			get { return Time.time - startTime >= TimeToComplete; }
		}

		public virtual bool IsReady
		{
			get { return true; }
		}

		public virtual bool ReadyToEnqueue
		{
			get { return true; }
		}

		/// <summary>
		/// Set-up mistakes, one per line (each line starts with a newline); empty when there are none.
		/// </summary>
		public virtual string ValidityErrors
		{
			get { return string.Empty; }
		}
	}
}
