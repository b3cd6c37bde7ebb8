/*
 * Runs the trigger's actions, with no context, whenever OnTransition is invoked on this component.
 */
using UnityEngine;


namespace InteractionSystem
{
    namespace Triggers
    {
        
        public class TriggerTransition : Trigger
        {
            void OnTransition()
            {
                base.TriggerActions(null);
            }
        }
    }	
}
