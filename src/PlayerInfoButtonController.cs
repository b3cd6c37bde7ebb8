/*
 * Raises a button with a position tween, then spins it about its axes for totalTime seconds. Setup
 * stores the z spin rate and starts the tween. The tween's finish callback sets startSpinning, and
 * while that flag is set Update feeds smoothed frame time into ApplyDelta until the time runs out.
 */
using UnityEngine;

public class PlayerInfoButtonController : MonoBehaviour
{
    float elapsedTime;
    public TweenPosition yPositionTween;
    public bool startSpinning = false;

    private Transform _mTrans;
    public Transform iconTransform;

    Transform mTrans
    {
        get
        {
            if (!_mTrans)
            {
                _mTrans = transform;
            }
            return _mTrans;
        }
    }

    public Vector3 rotationsPerSecond = new Vector3(0f, 0f, 0f);
    public float totalTime = 1f;

    public void Setup(float zRotation)
    {
        rotationsPerSecond.z = zRotation;
        RaiseYPosition();
    }

    void Update()
    {
        if (startSpinning)
        {
            ApplyDelta(Time.smoothDeltaTime, totalTime);
        }
    }

    public void RaiseYPosition()
    {

        // Each call adds ApplySpin to onFinished again.
        EventDelegate.Add(yPositionTween.onFinished, ApplySpin);
        yPositionTween.PlayForward();
    }

    public void ApplySpin()
    {
        startSpinning = true;
    }

    public void ApplyDelta(float delta, float totalTime)
    {
        elapsedTime += delta;
        // elapsedTime is never reset here, so once totalTime has passed, later spins stop on their
        // first frame.
        if(elapsedTime <= totalTime)
        {
            // The rate is in turns per second, so seconds × 360 gives degrees. For example, z =
            // 0.5 with a 0.02 s frame turns 0.5 × 0.02 × 360 = 3.6°.
            delta *= 360;
            Quaternion rot = Quaternion.Euler(rotationsPerSecond * delta);
            mTrans.rotation = mTrans.rotation * rot;
            iconTransform.localRotation = Quaternion.Inverse(mTrans.rotation);
        }
        else
        {
            // stop spinning
            startSpinning = false;
        }
    }
}
