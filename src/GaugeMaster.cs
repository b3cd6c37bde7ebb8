/*
 * Sends one completion fraction to every GaugeAnimationController below this object, found once in
 * Start, with sounds on by default.
 */
using UnityEngine;

public class GaugeMaster : MonoBehaviour
{

	private GaugeAnimationController[] gaugeAnimationControllers;
    public GaugeMaster()
    {



    }
	void Start ()
	{
		gaugeAnimationControllers = GetComponentsInChildren<GaugeAnimationController>();

    }

	void Update ()
	{

	}

    public void SetGauges(float percentPicketsCorrect)
    {
        foreach (GaugeAnimationController e in gaugeAnimationControllers)
        {
            e.SetGauge(percentPicketsCorrect);
        }
    }
}
