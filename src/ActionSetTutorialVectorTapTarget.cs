/*
 * Points the HUD tutorial at a fixed world position after DisplayTutorialDelay, rather than at an
 * object. ValidityErrors adds nothing beyond the base checks.
 */
using UnityEngine;
using CinemaDirector;
using InteractionSystem;

[CutsceneItem("None", "SetTutorialTarget", CutsceneItemGenre.ActorItem)]
public class ActionSetTutorialVectorTapTarget : InteractionSystem.Actions.Action
{
    public Vector3  Target;
    public float        DisplayTutorialDelay = 0;

    public ActionSetTutorialVectorTapTarget()
    {
    }

    protected override void DoActionImpl (InteractionContext context)
    {
        UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(Target, DisplayTutorialDelay);
    }

    public override string ValidityErrors
    {
        get
        {
            string errorString = string.Empty;

            errorString += base.ValidityErrors;

            return errorString;
        }
    }
}
