/*
 * Interaction-system action that writes a fixed string into the UILabel found on Target each time
 * the action runs.
 */
using UnityEngine;
using InteractionSystem;
using InteractionSystem.Actions;

public class ActionSetLabel : InteractionSystem.Actions.Action 
{
	public GameObject Target;
	public string Value = string.Empty;
	
	/// <summary>
	/// Looked up on every access rather than cached.
	/// </summary>
	UILabel label
	{ get { return Target.GetComponent<UILabel>(); } }
	
	protected override void DoActionImpl (InteractionContext context)
	{
		if(!label) return;
		label.text = Value;
	}
}
