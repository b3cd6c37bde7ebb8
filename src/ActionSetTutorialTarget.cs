/*
 * Sets or clears the HUD tutorial target by prop name in the current room. An empty Target clears
 * it. A found prop becomes either a plain tap target or, when InventoryTarget is set, the drop
 * point for dragging that inventory entry. Target must be non-null, since its length is read
 * first.
 */
using UnityEngine;
using CinemaDirector;
using InteractionSystem;

[CutsceneItem("None", "SetTutorialTarget", CutsceneItemGenre.ActorItem)]
public class ActionSetTutorialTarget : InteractionSystem.Actions.Action
{
    public string       Target;
    public float            DisplayTutorialDelay = 0;
    public string           InventoryTarget      = string.Empty;

    public ActionSetTutorialTarget()
    {
    }

    protected override void DoActionImpl (InteractionContext context)
    {
        if (Target.Length <= 0)
        {
            UIGamePanelManager.Instance.TheHUD.UITutorial.RemoveTarget();
        }
        else
        {
            Prop prop = ExplorableRoomLogic.instance.FindProp(Target);

            if (prop != null && prop.gameObject != null)
            {
                // InventoryTarget defaults to empty, so by default the plain tap target is used.
                if (InventoryTarget.Length > 0)
                {
                    UIGamePanelManager.Instance.TheHUD.UITutorial.SetInventoryDragTarget(InventoryTarget, prop.gameObject, DisplayTutorialDelay);
                }
                else
                {
                    UIGamePanelManager.Instance.TheHUD.UITutorial.SetTarget(prop.gameObject, false, DisplayTutorialDelay);
                }
            }
            else
            {
                // With no matching prop, no target is set; only TapHelper's state is switched.
                TapHelper.state = TapHelper.HelperStates.TapWorldObject;
            }
        }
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
