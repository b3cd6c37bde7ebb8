/*
 * Combines the child PicketSetControllers into one epoch state. Awake caches the picket sets,
 * ripples and gauge. CheckEpoch rechecks every set, marks the epoch passed only when all sets
 * pass, and then updates the gauge with the fraction correct and the ripple fluid levels.
 */
using UnityEngine;

public class EpochController : MonoBehaviour
{
	private PicketSetController[] pickets;
    public bool epochState;
    private RippleShader[] ripples;
    public int epochLevel;
    public GaugeAnimationController gauge;
    public float percentPicketsCorrect;
    private int totalPickets;
    private int totalCorrectPickets;
    public bool soundsOn = true;
	
	void Awake ()
	{		                
        pickets = GetComponentsInChildren<PicketSetController>();
        totalPickets = pickets.Length;

        epochState = false;

        ripples = GetComponentsInChildren<RippleShader>();
        // At this point epochState is false, so every ripple starts empty.
        SetMeter();

        gauge = GetComponentInChildren<GaugeAnimationController>();
	}
	
    public bool CheckEpoch()
    {
        // The count is rebuilt from zero on every check.
        totalCorrectPickets = 0;
        bool state = true;

        foreach (PicketSetController e in pickets)
        {
            e.CheckPicketSets();
            
            // state turns false at the first failing set, but the loop goes on so every set is
            // still rechecked and counted.
            if (state && !e.epochBranchState)
            {
                state = false;
            }

            if( e.epochBranchState )
                totalCorrectPickets++;
         }

        if (!state)
        {
            epochState = false;
        }

        else
        {
            epochState = true;
        }
        
        EvaluatePercentageOfCorrectPickets();

        // The ripples follow epochState here. MasterPicketController may then override them
        // through SetMeterBasedOnFluidLevel.
        SetMeter();

        // Useful for summing the total state for all epochs and all branches
        return epochState;
    }

    private void EvaluatePercentageOfCorrectPickets()
    {
        // For example, 3 of 4 correct gives 0.75. With no picket sets this is 0/0 in float
        // division, which gives NaN.
        percentPicketsCorrect = (float)totalCorrectPickets / totalPickets;
        gauge.SetGauge(percentPicketsCorrect, soundsOn);
    }

    /// <summary>
    /// false forces the ripples empty. true does not force them full; it falls back to the current
    /// epochState.
    /// </summary>
    public void SetMeterBasedOnFluidLevel(bool fluid)
    {
        if( fluid == false)
            SetMeter(false);

        else
            SetMeter();
    }

    private void SetMeter()
    {
        for (int i = 0; i < ripples.Length; i++)
        {
            if (epochState)
            {
                ripples[i].level = 1f;
            }

            else
            {
                ripples[i].level = 0f;
            }
        }
    }

    /// <summary>
    /// Sets every ripple to full or empty directly, ignoring epochState.
    /// </summary>
    private void SetMeter(bool state)
    {
        for (int i = 0; i < ripples.Length; i++)
        {
            if (state)
            {
                ripples[i].level = 1f;
            }

            else
            {
                ripples[i].level = 0f;
            }
        }
    }



}
