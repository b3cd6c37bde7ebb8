/*
 * Action that deactivates and then destroys the Prop found on this object or its parents, and does
 * nothing when none is found.
 */
using System;
using UnityEngine;

[CinemaDirector.CutsceneItemAttribute("Props", "DestroySelf", (CinemaDirector.CutsceneItemGenre)9)]
public class ActionDestroySelf : InteractionSystem.Actions.Action {

	protected override void DoActionImpl (InteractionContext context)
	{
		Prop prop = NGUITools.FindInParents<Prop>(transform);
		if(prop == null) {return;}
		prop.SetActive(false);
		UnityEngine.Object.Destroy(prop.gameObject);
	}
}
