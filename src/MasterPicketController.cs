/*
 * Checks the child EpochControllers in order and completes the activity when all of them pass. An
 * epoch counts only if every epoch before it also counted, which LowestPositionOfAether tracks,
 * and the fluid meters follow that. CompletionPercentage reports the fraction counted, and
 * soundsOn is pushed down to every epoch.
 */
using UnityEngine;
using EvleNex;

public class MasterPicketController : MonoBehaviour
{

	private int numAssignmentsCorrect;

	private int LowestPositionOfAether = -1;
	
    /// <summary>
    /// When false, CheckAssignments does nothing.
    /// </summary>
    public bool playerCanWin = true;
	
    public void CheckAssignments()
    {
        if (playerCanWin)
        {
            bool state = true;

            numAssignmentsCorrect = 0;
            LowestPositionOfAether = -1;

            // With no epochs nothing is checked, and the activity never completes here.
            if (MasterSet.Length > 0)
            {
                for (int i = 0; i < MasterSet.Length; i++)
                {
                    if (AssessEpoch(i))
                    {
                        numAssignmentsCorrect++;
                    }
                    else
                    {
                        state = false;
                    }
                }

                if (state)
                {
                    CompleteActivity();
                }
            }

        }
    }

    private bool AssessEpoch(int i)
    {
        if (MasterSet[i].CheckEpoch())
        {
            // For example, if epochs 0 and 1 pass, 2 fails and 3 passes: 0 and 1 count, 2 does
            // not, and 3 is not counted and its meter is emptied because the lowest counted epoch
            // is still 1. A failing epoch's meter is set by its own CheckEpoch.
            if (LowestPositionOfAether == i-1)
            {
                LowestPositionOfAether = i;
                MasterSet[i].SetMeterBasedOnFluidLevel(true);
                return true;
            }

            else
            {
                MasterSet[i].SetMeterBasedOnFluidLevel(false);
                return false;
            }
        }

        return false;
    }


    public float CompletionPercentage
    {
        get
        {
            // For example, 2 of 4 gives 0.5. With no epochs this is 0/0, which gives NaN.
            return numAssignmentsCorrect/((float)MasterSet.Length);
        }

    }

    public bool soundsOn
    {

        set
        {
            for( int i = 0; i < EpochsLength; i++ )
                MasterSet[i].soundsOn = value;
        }
    }

	EpochController[] _MasterSet;
	EpochController[] MasterSet
	{
		get
		{
			// The children are found on first use and cached, so epochs added later are not seen.
			if( _MasterSet == null )
			{
				_MasterSet = GetComponentsInChildren<EpochController>();
			}

			return _MasterSet;
		}
	}

	int EpochsLength { get { return MasterSet.Length; } }
    
    private void CompleteActivity()
    {
        // Completion goes through Overwatch when it exists and falls back to
        // LearningMachineController otherwise.
        if (Overwatch.instance != null)
        {
            Overwatch.instance.CompleteActivity(Overwatch.instance.CurrentActivity);
        }
        else
        {
            LearningMachineController.Instance.CompleteCurrentActivity();
        }
    }

}
