/*
 * Action that sets the alpha of the UIWidget on Target, and also its color, but only when SetColor
 * is ticked.
 */
using UnityEngine;
using InteractionSystem;
using InteractionSystem.Actions;

namespace InteractionSystem.Actions
{
	public class ActionSetColor : Action 
	{
		public GameObject Target;
		public bool SetColor;
		public Color color = Color.white;
		[Range(0, 1)] public float alpha = 1;
		
		public UIWidget widget
		{ get { return Target.GetComponent<UIWidget>(); } }
		
		protected override void DoActionImpl (InteractionContext context)
		{
			if(SetColor)
				widget.color = color;
			// Alpha is applied after color, so it replaces whatever alpha the color carried.
			widget.alpha = alpha;
		}
	}
}
