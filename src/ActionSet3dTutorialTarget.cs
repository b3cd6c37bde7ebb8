/*
 * Points the HUD tutorial at a world object, or clears it when Target is null. With a target, it
 * shows it after DisplayTutorialDelay, passes PrimaryAction through, and switches TapHelper to
 * expecting a world-object tap.
 */
using UnityEngine;
using CinemaDirector;

[CutsceneItem("None", "Set3dTutorialTarget", CutsceneItemGenre.ActorItem)]
public class ActionSet3dTutorialTarget : InteractionSystem.Actions.Action
{
    public Transform    Target;
    public float        DisplayTutorialDelay = 0;
    public bool         PrimaryAction        = true;

    public ActionSet3dTutorialTarget()
    {
    }

    protected override void DoActionImpl (InteractionContext context)
    {
        if (Target == null)
        {
            UIGamePanelManager.Instance.TheHUD.UITutorial.RemoveTarget ();
        }
        else
        {
            UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget (Target.gameObject, false, DisplayTutorialDelay, Vector3.zero, null, PrimaryAction);

            TapHelper.state = TapHelper.HelperStates.TapWorldObject;
        }
    }
}
