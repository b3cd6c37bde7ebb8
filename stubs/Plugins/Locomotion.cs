// Stands in for the Mecanim sample's Locomotion helper: it steers the animator's "Speed" and "Direction" parameters, easing towards each new value.
using UnityEngine;

public class Locomotion
{
    const float SpeedDampTime = 0.1f;
    const float DirectionDampTime = 0.25f;
    readonly Animator mAnimator;

    public Locomotion(Animator animator)
    {
        mAnimator = animator;
    }

    public void Do(float speed, float direction)
    {
        if (mAnimator == null) return;
        Ease("Speed", speed, SpeedDampTime);
        Ease("Direction", direction, DirectionDampTime);
    }

    void Ease(string name, float target, float dampTime)
    {
        float current = mAnimator.GetFloat(name);
        mAnimator.SetFloat(name, current + (target - current) * Mathf.Clamp01(Time.deltaTime / dampTime));
    }
}
