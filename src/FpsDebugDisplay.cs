/*
 * Shows a smoothed frame rate on a label by averaging per-frame rates over half-second intervals,
 * and colours the text by threshold.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel))]
public class FpsDebugDisplay : MonoBehaviour
{
    private const float UpdateInterval = 0.5f;

    private UILabel label;
    private float accum = 0; // FPS accumulated over the interval
    private int frames = 0; // Frames drawn over the interval
    private float timeleft; // Left time for current interval

    private void Awake()
    {
        label = GetComponent<UILabel>();
        timeleft = UpdateInterval;
    }

    private void Update()
    {
        timeleft -= Time.deltaTime;
        // Adds this frame's instant rate. For example, frames of 0.02 s and 0.04 s at timeScale 1
        // add 50 and 25, which average to 37.5.
        accum += Time.timeScale / Time.deltaTime;
        ++frames;

        if (timeleft <= 0)
        {
            float fps = accum / frames;
            
            label.text = string.Format("{0:F2} FPS", fps);

            // Below 10 is red, 10 up to under 30 is yellow, and 30 or more is white.
            if (fps < 10)
                label.color = Color.red;
            else
                label.color = (fps < 30) ? Color.yellow : Color.white;
            
            // Resets to a full interval without carrying over the overshoot past zero.
            timeleft = UpdateInterval;
            accum = 0.0f;
            frames = 0;
        }
    }
}
