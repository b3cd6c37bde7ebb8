using UnityEngine;

/// <summary>
/// This action will attempt to stop sound(s) playing with the specified sound name. It will stop it on the specified target transform, 
/// or if no transform is specified, on this transform.
/// </summary>
[CinemaDirector.CutsceneItem("Audio", "AM_StopSound", CinemaDirector.CutsceneItemGenre.GlobalGenericAction)]

public class Action_AM_StopSound : InteractionSystem.Actions.Action {
    
    /// <summary>
    /// Target, on which the sound will be stopped.
    /// </summary>
    public Transform target;
    
    private bool isDone;

    /// <summary>
    /// Sound that should be stopped. This has to be a string, which is name of the sound in the AR_AudioManager.
    /// </summary>
    public string soundName = string.Empty;

    /// <summary>
    /// Runs to completion in one call, so IsFinished is true as soon as this returns.
    /// </summary>
    protected override void DoActionImpl(InteractionContext context)
    {
        isDone = false;

        // Set the target to this object, if no target is specified
        if (target == null)
        {
            // The fallback is stored in the field, so later runs reuse this transform.
            target = this.transform;
        }

        // Stopping the sound with AR_AudioManager
        Debug.Log("[AUDIO] Stopping sound " + soundName + " from playing on " + target.name + ".");
        AR_AudioManager.Instance.StopSoundOnTransform(soundName, target, 0f);

        isDone = true;
    }

    public override bool IsFinished
    {
        get { return isDone; }
    }

    public override string ValidityErrors
    {
        get {
            // Only the sound name is checked; an unset target is allowed because DoActionImpl
            // falls back to this transform.
            string validity = string.Empty;
            validity += base.ValidityErrors;

            // Soundname check
            if (string.IsNullOrEmpty(soundName))
            {
                validity += "\n[Sound Name] is not set to a string value.";
            }

            return validity;
        }
    }

}
