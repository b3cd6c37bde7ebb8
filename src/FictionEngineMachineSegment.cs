/*
 * A slot on a rotor that holds at most one piece, shows its status through a light sprite and
 * remembers its last assignment state. Linking a piece sets the light to untested, and unlinking
 * turns it off. Marking the slot correct enables the rotor's Spin component and, on the first
 * switch to the correct sprite, spawns a particle effect under the slot.
 */
using UnityEngine;

public class FictionEngineMachineSegment : MonoBehaviour
{
    public GameObject windParticleSystem;
    private Vector3 windCloudPositionOffset = new Vector3(-350, -20, 0);
    private Vector3 windCloudRotationOffset = new Vector3(270, 0, 0);

    public GameObject particleSystem;
    public UISprite LightSprite;

    private const string LightOff = "UI_FE_Spinner_LightOff";
    private const string LightUntested = "UI_FE_Spinner_LightOn";
    private const string LightCorrect = "UI_FE_Spinner_LightCorrect";

    private FictionEnginePiece _currentlinked;
    private Spin spinOnCorrect;

    public bool machineBoolState = true;

    private int assignmentState = 2;

    void Start()
    {
        // The Spin is searched for from the parent downward and kept off until a correct
        // assignment.
        spinOnCorrect = transform.parent.GetComponentInChildren<Spin>();
        spinOnCorrect.enabled = false;

    }
    FictionEnginePiece currentlyLinked
    {
        get
        {
            return _currentlinked;
        }
        set
        {
            if (value == null)
            {
                SetColorOfLight(AssignmentState.IncorrectlyAssigned);
            }
            else
            {
                SetColorOfLight(AssignmentState.UntestedAssignment);
            }
            _currentlinked = value;
        }
    }

    public bool IsMachineIsAlreadyLinkedToObject()
    {
        if (currentlyLinked == null)
        {
            return false;
        }

        return true;
    }

    public void LinkObject(FictionEnginePiece link)
    {

        currentlyLinked = link;

        // Unity's bool conversion skips a null or destroyed piece, which has still replaced the
        // link above.
        if (link)
        {
            link.MachineState(machineBoolState);
        }
    }

    /// <summary>
    /// Sets the color of light. this is determined by the Assignment State. Passed by the Machine that we are checking.
    /// If this is valid, that means that the card here has been correctly assigned.
    /// </summary>
    /// <param name="i">The index.</param>
    public void SetColorOfLight(AssignmentState i)
    {
        if (i == AssignmentState.CorrectlyAssigned)
        {
            // Before Start runs, spinOnCorrect is still null, so a correct assignment made earlier
            // does not enable the Spin.
            if (spinOnCorrect)
            {
                spinOnCorrect.enabled = true;
            }
            // Checking the sprite name first means repeated correct calls spawn only one particle
            // effect.
            if (LightSprite.spriteName != LightCorrect)
            {
                GameObject temp = Instantiate(particleSystem) as GameObject;
                temp.transform.parent = this.transform;
                temp.transform.position = transform.position;
            }
            LightSprite.spriteName = LightCorrect;

        }
        if (i == AssignmentState.UntestedAssignment)
        {
            LightSprite.spriteName = LightUntested;
        }
        if (i == AssignmentState.IncorrectlyAssigned)
        {
            LightSprite.spriteName = LightOff;
        }
        // Stored on every call, including values that match none of the three branches; those
        // leave the light unchanged.
        assignmentState = (int)i;
    }
    public bool PicketIsCorrectlyAssigned()
    {
        if (assignmentState == (int)AssignmentState.CorrectlyAssigned)
        {
            return true;
        }
        return false;

    }
}
