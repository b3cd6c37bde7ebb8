/*
 * A three-state gauge needle (nil, mid, full) run by TweenRotation hover tweens for each state and
 * transition tweens between them. Start plays the nil hover and links each transition's onFinished
 * to the hover of the state it ends in. SetGauge compares the new level with the previous one and
 * plays the needed transitions, with sounds only when rising.
 */
using UnityEngine;

public class GaugeAnimationController : MonoBehaviour {

    public TweenRotation gaugeNil;
    public TweenRotation gaugeMid;
    public TweenRotation gaugeFull;

    public TweenRotation gaugeNilToMid;
    public TweenRotation gaugeMidToFull;
    public TweenRotation gaugeFullToMid;
    public TweenRotation gaugeMidToNil;

    private float currentLevel;

    public TweenRotation currentState;

    public bool test;
    
	// Use this for initialization
	void Start () {
        currentLevel = 0f;
        
        currentState = gaugeNil;
        gaugeNil.PlayForward();
        
        EventDelegate.Add(gaugeNilToMid.onFinished, gaugeMidHover);
        EventDelegate.Add(gaugeMidToNil.onFinished, gaugeNilHover);
        EventDelegate.Add(gaugeMidToFull.onFinished, gaugeFullHover);
        EventDelegate.Add(gaugeFullToMid.onFinished, gaugeMidHover);

    }

    public void SetGauge(float level, bool playsounds = true)
    {
        // Rising: a level from 0.5 up to below 1 plays nil-to-mid, and 1 or more plays
        // mid-to-full. A rise that stays below 0.5 plays nothing. A jump from 0 straight to 1
        // plays only mid-to-full.
        if (level > currentLevel)
        {
            if (level >= 0.5 && level < 1)
            {
                gaugeNil.enabled = false;
                // The tween is reset before playing so it restarts from its beginning even if it
                // ran before.
                gaugeNilToMid.ResetToBeginning();
                gaugeNilToMid.PlayForward();
                if( playsounds )
                    AR_AudioManager.Instance.PlayUIAudio( "GaugeHiss" );
            }

            if (level >= 1)
            {
                gaugeMid.enabled = false;
                gaugeMidToFull.ResetToBeginning();
                gaugeMidToFull.PlayForward();

                if( playsounds )
                {
                    AR_AudioManager.Instance.PlayUIAudio( "GaugeHiss" );
                    AR_AudioManager.Instance.PlayUIAudio( "AetherBubbles" );
                }
            }
        }

        else if (level < currentLevel)
        {
            // Falling: a level from 0.5 up to below 1 plays full-to-mid, and below 0.5 plays
            // mid-to-nil. A drop from 1 straight to 0.25 plays only mid-to-nil.
            if (level < 1 && level >= 0.5)
            {
                gaugeFull.enabled = false;
                gaugeFullToMid.ResetToBeginning();
                gaugeFullToMid.PlayForward();
            }

            if (level < 0.5)
            {
                gaugeMid.enabled = false;
                gaugeMidToNil.ResetToBeginning();
                gaugeMidToNil.PlayForward();
            }
        }

        // Stored in every case, so repeating the same level does nothing.
        currentLevel = level;
    }

    private void gaugeNilHover()
    {
        gaugeNil.PlayForward();
    }

    private void gaugeMidHover()
    {
        gaugeMid.PlayForward();
    }

    private void gaugeFullHover()
    {
        gaugeFull.PlayForward();
    }

}
