/*
 * Runs the trigger's actions each time accumulated frame time reaches TimeToTrigger seconds, then
 * starts counting again from zero.
 */
using UnityEngine;

namespace InteractionSystem
{
    namespace Triggers
    {
        public class TriggerTimer : Trigger
        {
            float currentTimer = 0.0f;
            public float TimeToTrigger = 10.0f;

            void Update()
            {
                this.currentTimer += Time.deltaTime;

                if (this.currentTimer < this.TimeToTrigger)
                    return;

                base.TriggerActions(null);

                // Resetting to zero drops any overshoot, so with 0.3 s frames and a 10 s target
                // the actions run at about 10.2 s.
                this.currentTimer = 0.0f;
            }
        }
    }
}
