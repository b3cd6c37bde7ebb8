using UnityEngine;

namespace InteractionSystem.Triggers
{
	/// <summary>
	/// Re-fires the actions on its own object after a random wait between minInterval and
	/// maxInterval seconds of real time (pauses and time scale do not hold it back), again and again.
	/// With maxInterval at zero (the default) it waits for good: it is only a hook that an action can
	/// be given an interval through.
	/// </summary>
	public class TriggerRealtime : Trigger
	{
		public float minInterval = 0.0f;
		public float maxInterval = 0.0f;

		float nextTriggerTime = -1.0f;

		void OnEnable()
		{
			ScheduleNext();
		}

		void Update()
		{
			if (nextTriggerTime < 0.0f || Time.realtimeSinceStartup < nextTriggerTime)
				return;

			ScheduleNext();
			base.TriggerActions(null);
		}

		void ScheduleNext()
		{
			if (maxInterval <= 0.0f)
			{
				nextTriggerTime = -1.0f;
				return;
			}
			nextTriggerTime = Time.realtimeSinceStartup + Random.Range(Mathf.Max(0.0f, minInterval), Mathf.Max(minInterval, maxInterval));
		}
	}
}
