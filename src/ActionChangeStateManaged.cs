/*
 * Variant of ActionChangeState that requires a TriggerRealtime component and builds a state-change
 * PropManagerQuery for its prop and state before handing off to the base state change.
 */
using UnityEngine;
using InteractionSystem.Triggers;
using InteractionSystem.Manager;
using InteractionSystem.Manager.Queue;



[RequireComponent(typeof(TriggerRealtime))]
[CinemaDirector.CutsceneItemAttribute("Props", "ChangeStateManaged", (CinemaDirector.CutsceneItemGenre)9)]
public class ActionChangeStateManaged : ActionChangeState
{
    [SerializeField]
    private TriggerRealtime waitTriggerOnDeniedState;
    [SerializeField]
    protected float minOverrideTriggerInterval;
    [SerializeField]
    protected float maxOverrideTriggerInterval;

    protected override void DoActionImpl(InteractionContext context)
    {
        PropManagerQuery query = new PropManagerQuery(QueryType.StateChange, this.prop, base.StateName);
        // The base class does the change itself, including the quick-reset choice.
        base.DoActionImpl(context);
    }
}
