/*
 * Action that replaces the text of the UILabel on Target with Text when run.
 */
using UnityEngine;
using InteractionSystem;
using InteractionSystem.Actions;

namespace InteractionSystem.Actions
{
	public class ActionChangeLabel : Action 
	{
		public string Text;
		public GameObject Target;
		
		UILabel label
		{ get { return Target.GetComponent<UILabel>(); } }
		
		protected override void DoActionImpl (InteractionContext context)
		{
			 // The label is looked up afresh on every run.
			 label.text = Text;
		}
	}
}
