/*
 * Runs the trigger's actions once in Start and again on each later re-enable. The started flag
 * stops the first OnEnable, which Unity calls before Start, from firing them twice.
 */
using UnityEngine;

namespace InteractionSystem
{
	namespace Triggers
	{
		public class TriggerStartOrEnable : Trigger
		{
			bool started = false;
			
			void Start()
			{
				if (started)
					return;
				
				base.TriggerActions( null );
				started = true;
			}
			
			void OnEnable()
			{
				if (!started)
					return;

				base.TriggerActions( null );
			}
		}
	}	
}
