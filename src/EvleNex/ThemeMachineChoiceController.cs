/*
 * Drives one choice button of the question sequence: it shows the choice text, slides in through
 * its TweenPosition, plays a clamp animation when toggled and reports presses to
 * ThemeMachineController.SelectChoice. Initialise must run before SetEnabled or Hide, since it
 * caches the collider, animation and tween those use.
 */
using UnityEngine;
using System.Collections;

namespace EvleNex
{
	public class ThemeMachineChoiceController : MonoBehaviour 
	{
		const string CLAMP_ANIM = "ClampOpen";
		
		
		private ThemeMachineController controller;
		
		public ThemeMachineChoice Choice { get; private set; }

		[SerializeField]
		GameObject choiceGO;
		[SerializeField]
		GameObject clampGO;

		[SerializeField]
		UILabel label;
		
		Animation _anim;
		
		Collider _collider;
		
		TweenPosition tweenInOut;
	
		
		/// <summary>
		/// Initialise the specified controller, choice and isChoice.
		/// </summary>
		/// <param name='controller'>
		/// Controller.
		/// </param>
		/// <param name='choice'>
		/// Choice.
		/// </param>
		/// <param name='isChoice'>
		/// Is choice.
		/// </param>
		public void Initialise( ThemeMachineController controller, ThemeMachineChoice choice, bool isChoice = true )
		{
			this.controller = controller;
			Choice = choice;
			label.text = choice.text;
			
			_collider = collider;
			// Entries that are not choices get no collider and no clamp, so they cannot be
			// pressed.
			_collider.enabled = isChoice;
			
			_anim = animation;
			clampGO.SetActive( isChoice );
			
			tweenInOut = GetComponent< TweenPosition >();
			
			if ( isChoice )
			{
				// Starts at the tween's from height, then waits one tween duration plus 0.1
				// seconds before sliding in.
				transform.SetYPosLocal( tweenInOut.from.y );
				StartCoroutine( WaitAndTweenIn() );
			}
		}
		
		
		IEnumerator WaitAndTweenIn()
		{
			yield return new WaitForSeconds( tweenInOut.Duration + 0.1f );
			tweenInOut.PlayForward();
		}
		
		
		//------------------------------
		public string GetChoicetext()
		{
			if ( Choice != null )
				return Choice.text;
			
			
			return string.Empty;
		}		
		
		
		//------------------------------
		public void SetEnabled( bool enabled )
		{
			choiceGO.SetActive( enabled );
			_collider.enabled = enabled;

			if ( enabled ) 
			{
				_anim[ CLAMP_ANIM ].speed = - 1.0f;
				// Enabling plays the clamp backwards from the mirrored point, so it reverses
				// mid-motion: with length 1.0 and time 0.3, playback resumes at 0.7.
				_anim[ CLAMP_ANIM ].time = animation[ CLAMP_ANIM ].length - _anim[ CLAMP_ANIM ].time;
			}
			else
			{
				_anim[ CLAMP_ANIM ].speed = 1.0f;
			}
			
			_anim.Play( CLAMP_ANIM );
			
			AR_AudioManager.Instance.PlayUIAudio( enabled ? "ThemeMachinePicketClampClose" : "ThemeMachinePicketClampOpen", string.Empty, false, 0.0f );
		}
		
		
		//------------------------------
		public void Hide()
		{
			StartCoroutine( HideCoroutine() );
		}
		
		
		//------------------------------
		IEnumerator HideCoroutine()
		{
			// The collider goes off first so the choice cannot be picked while it slides out and
			// is destroyed.
			_collider.enabled = false;
			
			tweenInOut.PlayReverse();
			
			yield return new WaitForSeconds( tweenInOut.Duration );

			Destroy( gameObject );
		}
		
		
		//------------------------------
		void OnPress( bool down )
		{
			// Accepts only NGUI's left mouse button (-1) or first touch (0), and acts on press
			// down.
			if ( UICamera.currentTouchID == -1 || UICamera.currentTouchID == 0 ) 
			{
				if ( down && Choice != null ) 
				{
					controller.SelectChoice( Choice, this );
				}			
			}
		}
		
		
		public enum EndType
		{
			None = 0,
			DeadEnd = 1,
			MachineEnd = 2
		}
    }
}
