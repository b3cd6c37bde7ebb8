/*
 * Action that sets one float shader property on the materials of a prop's renderers. PreAction
 * collects the materials from the prop's renderers and their children, and DoActionImpl then
 * writes newValue into each one.
 */
using System;
using UnityEngine;
using System.Collections.Generic;


[CinemaDirector.CutsceneItemAttribute("Props", "SetMaterialFloat", (CinemaDirector.CutsceneItemGenre)9)]
public class ActionSetPropMaterialFloat : InteractionSystem.Actions.Action {

	public string propKey;
	public string shaderVar;
	public float newValue;

	/// <summary>
	/// Never cleared, so each PreAction call adds to what earlier calls collected.
	/// </summary>
	private List<Material> materials = new List<Material>();
	
	protected override void PreAction ()
	{
		Prop propTarget = ExplorableRoomLogic.instance.FindProp(propKey);
		if(propTarget == null || string.IsNullOrEmpty(shaderVar)){return;}
		if(propTarget == null) {return;}
		
		Renderer[] renderers = propTarget.GetComponentsInChildren<Renderer>();
		foreach(Renderer r in renderers)
		{
			// Renderer.materials yields per-renderer material instances, so the change affects
			// this prop rather than shared material assets.
			foreach(Material mat in r.materials) 	materials.Add(mat);
		}
	}
	
	protected override void DoActionImpl (InteractionContext context)
	{
		foreach(Material mat in materials)
		{
			// Skips materials that were destroyed after collection.
			if(mat == null) {continue;}
			mat.SetFloat(shaderVar, newValue);
		}
	}

	public override string ValidityErrors {
		get {
			string errorMessage = string.Empty;
			errorMessage += base.ValidityErrors;
        	if (string.IsNullOrEmpty(propKey)) {errorMessage += "\n[Prop Key] is NULL or Empty.";}
			if (string.IsNullOrEmpty(shaderVar)) {errorMessage += "\n[Shader Var] is NULL or Empty.";}

			return errorMessage;
		}
	}
}
