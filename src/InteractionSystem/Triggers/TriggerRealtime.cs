using UnityEngine;

namespace InteractionSystem.Triggers
{
	/// <summary>
	/// Fires its actions again and again, each time after a random wait between minInterval and
	/// maxInterval seconds of real time (game pauses and time scale do not hold it back).
	/// </summary>
	public class TriggerRealtime : Trigger
	{
		public float minInterval = 5.0f;
		public float maxInterval = 10.0f;

		float nextTriggerTime = -1.0f;

		void OnEnable()
		{
			ScheduleNext();
		}

		void Update()
		{
			if (Time.realtimeSinceStartup < nextTriggerTime)
				return;

			ScheduleNext();
			base.TriggerActions(null);
		}

		void ScheduleNext()
		{
			nextTriggerTime = Time.realtimeSinceStartup + Random.Range(minInterval, Mathf.Max(minInterval, maxInterval));
		}
	}
}
