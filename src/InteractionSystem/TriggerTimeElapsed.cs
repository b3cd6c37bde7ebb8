/*
 * A Trigger subclass that exposes TimePassed, set to ten seconds by default.
 */
using UnityEngine;

namespace InteractionSystem
{
	namespace Triggers
	{
		public class TriggerTimeElapsed : Trigger
		{
			public float TimePassed = 10.0f;
		}
	}	
}
