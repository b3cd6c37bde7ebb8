/*
 * Action that switches the owning Prop, found on this object or a parent, into a named state. When
 * the parent Trigger fired during initialisation and a quick-reset state is set, that state is
 * used instead of StateName. It throws if no Prop is found.
 */
using System;
using UnityEngine;
using InteractionSystem.Triggers;
using InteractionSystem.Manager;

[CinemaDirector.CutsceneItemAttribute("Props", "ChangeState", (CinemaDirector.CutsceneItemGenre)9)]
public class ActionChangeState : InteractionSystem.Actions.Action {

	public string StateName;
	public string OptionalQuickResetState;

	// Rly Triggers shouldn't be part of a Action:
	protected InteractionSystem.Triggers.Trigger Trigger { get; private set; }

	public Prop prop {
		get {
			// Looked up again on every access: this object first, then its parents.
			Prop component = gameObject.GetComponent<Prop>();
			if(! component) {component = NGUITools.FindInParents<Prop>(transform);}
			return component;
		}
	}

	private void Awake () {
		// An unset Weight of 0 is raised to int.MaxValue.
		if(Weight == 0) Weight = int.MaxValue;
		Trigger = NGUITools.FindInParents<InteractionSystem.Triggers.Trigger>(gameObject);
	}

	protected override void DoActionImpl (InteractionContext context) {

		// Both the trigger condition and a non-empty OptionalQuickResetState are needed; otherwise
		// StateName is used.
		bool isRestart =
			Trigger && Trigger.TriggeredDuringInitialisation &&
			!string.IsNullOrEmpty(OptionalQuickResetState);

		if(isRestart) ChangeState(OptionalQuickResetState);
		    else      ChangeState(StateName);
	}

	protected void ChangeState(string stateName)
	{
		if(!prop) {
			throw new UnityException("You're trying to change state on something that isn't a prop!");
        }

		prop.ChangeState(stateName);
	}

	public override string ValidityErrors {
		get {
			string errorMessage = string.Empty;
			errorMessage += base.ValidityErrors;
        	// Only StateName is required, because an empty OptionalQuickResetState just turns off
        	// the reset path.
        	if (string.IsNullOrEmpty(StateName)) {errorMessage += "\n[State Name] is NULL or Empty.";}
			return errorMessage;
		}
	}
}
