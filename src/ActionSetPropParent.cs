/*
 * Action that reparents a prop found by key under the given Transform, or detaches it to the scene
 * root when parent is null.
 */
using System;
using UnityEngine;

[CinemaDirector.CutsceneItemAttribute("Props", "SetParent", (CinemaDirector.CutsceneItemGenre)9)]
public class ActionSetPropParent : InteractionSystem.Actions.Action {

	public string propKey;
	public Transform parent;

	protected override void DoActionImpl (InteractionContext context)
	{
		Prop propTarget = ExplorableRoomLogic.instance.FindProp(propKey);
		if(propTarget != null)
		{
			// With a parent, the world pose is kept. With a null parent, the prop's local position
			// and rotation become its world values.
			propTarget.transform.SetParent(parent, (parent != null));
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
