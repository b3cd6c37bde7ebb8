/*
 * Action that, when run, empties a target sprite's fill and then grows it to full over TimeToFill
 * seconds in Update. TimeToComplete reports the same duration.
 */
using UnityEngine;
using InteractionSystem;
using InteractionSystem.Actions;

namespace InteractionSystem.Actions
{
	public class ActionAnimateFill : Action 
	{
		public GameObject Target;
		public float TimeToFill = 0.5f;
		bool started = false;

		UISprite sprite
		{ get { return Target.GetComponent<UISprite>(); } }
		
		protected override void DoActionImpl (InteractionContext context)
		{
			if(!sprite) return;
			sprite.fillAmount = 0;
			started = true;	
		}

		void OnEnable()
		{
			if(!sprite) return;
			sprite.fillAmount = 0f;
		}

		void OnDisable()
		{
			// Disabling stops the fill where it is; re-enabling resets it to zero.
			started = false;
		}

		void Update()
		{
			if(!started) return;
				// Example: with TimeToFill 0.5 at 60 fps, each frame adds about 0.033, so the fill
				// is full in about 30 frames.
				sprite.fillAmount += Time.deltaTime / TimeToFill;

			if(sprite.fillAmount >= 1f)
			{
				sprite.fillAmount = 1f;
				started = false;
			}
		}
			
		protected override float TimeToComplete
		{
			get { return TimeToFill; }	
		}
		
	}
}
