/*
 * Turns a spinner hand about its Z axis each frame, with the direction set by the hand mode.
 * PingPong flips the direction at random intervals of 0.3 to 0.8 seconds.
 */
using UnityEngine;

namespace Battle
{
    public class HandController : MonoBehaviour
    {
        private float nextDirectionChangeTime = 0f;
        private float currentAngle = 0f;

        /// <summary>
        /// The public angle is 90 minus the stored local Z rotation, so a public angle of 0 puts
        /// the transform at 90 degrees. The setter writes the rotation straight to the transform.
        /// </summary>
        public float CurrentAngle
        {
            get { return 90f - this.currentAngle; }
            private set
            {
                currentAngle = 90f - value;
                this.transform.localRotation = Quaternion.Euler(0, 0, currentAngle);
            }
        }

        private int direction = 1;

        private const float MinDirectionChangeTime = 0.3f;
        private const float MaxDirectionChangeTime = 0.8f;
        private const float BaseSpeedMultiplier = 900f;

        private static float GetNextDirectionChangeTime()
        {
            return Time.time  + Random.Range(MinDirectionChangeTime, MaxDirectionChangeTime);
        }

        public void UpdateHand(float speed, SpinnerData.HandModeType mode)
        {
            switch (mode)
            {
                case SpinnerData.HandModeType.Normal:
                    direction = 1;
                    break;
                case SpinnerData.HandModeType.Reverse:
                    direction = -1;
                    break;
                case SpinnerData.HandModeType.PingPong:
                    // nextDirectionChangeTime starts at 0, so the first PingPong frame flips the
                    // direction at once.
                    if (Time.time >= nextDirectionChangeTime)
                    {
                        direction *= -1;
                        nextDirectionChangeTime = GetNextDirectionChangeTime();
                    }
                    break;
            }

            // Example: direction 1, deltaTime 0.02 and speed 0.5 give 0.02*0.5*900 = 9 degrees per
            // frame. The angle is never wrapped, so it can pass 360.
            CurrentAngle += direction*Time.deltaTime*speed*BaseSpeedMultiplier;
        } 

        public void ResetRotation()
        {
            CurrentAngle = Random.Range(0f, 360f);
        }
    }
}
