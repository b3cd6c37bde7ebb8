/*
 * Action that finds a prop by key in the room logic and sets its IsInteractive flag to the
 * configured value, skipping silently if no prop matches.
 */
using System;
using UnityEngine;

[CinemaDirector.CutsceneItemAttribute("Props", "SetInteractive", (CinemaDirector.CutsceneItemGenre)9)]
public class ActionSetPropInteractive : InteractionSystem.Actions.Action {

	public string propKey;
	/// <summary>
	/// Defaults to true, so a newly added action enables interaction.
	/// </summary>
	public bool interactive = true;

	protected override void DoActionImpl (InteractionContext context)
	{
		Prop propTarget = ExplorableRoomLogic.instance.FindProp(propKey);
		if(propTarget != null)
		{
			propTarget.IsInteractive = interactive;
		}
	}

	public override string ValidityErrors {
		get {
			string errorMessage = string.Empty;
			errorMessage += base.ValidityErrors;
        	if (string.IsNullOrEmpty(propKey)) {errorMessage += "\n[Prop Key] is NULL or Empty.";}
			return errorMessage;
		}
	}
}
