/*
 * Turns a timer's hand around the Z axis in proportion to a fraction of elapsed time. Awake places
 * the hand at the start angle.
 */
using UnityEngine;

namespace Battle
{
    public class TimerHandController : MonoBehaviour
    {
        [SerializeField]
        Transform? hand;

        [SerializeField]
        float minRotation = +150f;

        [SerializeField]
        float maxRotation = -150f;

        void Awake()
        {
            this.RotateHand(this.minRotation);
        }

        void RotateHand(float angle)
        {
            if (this.hand)
                this.hand!.transform.eulerAngles = Vector3.forward * angle;
        }

        public void UpdateHand(float percentage)
        {
            // Linear from minRotation to maxRotation: 0 gives +150°, 0.5 gives 0° and 1 gives
            // -150°. Values outside 0–1 are not clamped and rotate past either end.
            this.RotateHand(this.minRotation + (this.maxRotation - this.minRotation) * percentage);
        }
    }
}
