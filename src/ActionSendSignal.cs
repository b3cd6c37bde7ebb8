/*
 * Action that passes its signal name to the room logic's ProcessPropSignal and logs it.
 */
using System;
using UnityEngine;

[CinemaDirector.CutsceneItemAttribute("Props", "SendSignal", (CinemaDirector.CutsceneItemGenre)9)]
public class ActionSendSignal : InteractionSystem.Actions.Action {
	
	public string signalName;
	
	protected override void DoActionImpl (InteractionContext context)
	{
		// Goes through the static ExplorableRoomLogic.instance rather than the current room
		// object, so that instance must be set.
		ExplorableRoomLogic.instance.ProcessPropSignal(signalName);
		Debug.Log("Sending Signal [" + signalName + "]");
	}

	public override string ValidityErrors {
		get {
			string errorMessage = string.Empty;
			errorMessage += base.ValidityErrors;
        	if (string.IsNullOrEmpty(signalName)) {errorMessage += "\n[Signal Name] is NULL or Empty.";}
			return errorMessage;
		}
	}
}
