/*
 * Stops the AudioPlayProcedural component on a target transform when the action runs. Start
 * resolves the target, using this object's own transform when none is assigned, and caches the
 * component. DoActionImpl then calls StopPlaying with the cut-off flag, or only logs when no
 * component was found, and marks itself finished at its end.
 */
using UnityEngine;

/// <summary>
/// This Action will stop any AudioPlayProcedural component script on the transform specified.
/// </summary>
[CinemaDirector.CutsceneItem("Audio", "AM_StopProceduralSound", CinemaDirector.CutsceneItemGenre.GlobalGenericAction)]

public class Action_AM_StopProceduralSound : InteractionSystem.Actions.Action
{
    public Transform target;

    public bool cutOffCurrentlyPlayingSounds;

    private bool isDone;

    private AudioPlayProcedural audioPlayProcedural;

    void Start()
    {
        if (target == null)
        {
            target = this.transform;
        }
        // The component is looked up once here, so one added to the target after Start is not seen
        // by DoActionImpl.
        audioPlayProcedural = target.GetComponent<AudioPlayProcedural>();
    }

    protected override void DoActionImpl(InteractionContext context)
    {
        isDone = false;

        if (audioPlayProcedural == null)
        {
            Debug.Log("[AUDIO] Tried to stop sound on " + target.name + " but can't find the AudioPlayProcedural component.");
        }
        else
        {
            audioPlayProcedural.StopPlaying(cutOffCurrentlyPlayingSounds);
        }

        isDone = true;
    }

    public override bool IsFinished
    {
        get { return isDone; }
    }

    public override string ValidityErrors
    {
        get
        {
            string validity = string.Empty;
            validity += base.ValidityErrors;

            if (target == null)
            {
                validity += "\n[Target] has not been assigned.";
            }

            return validity;
        }
    }

}
