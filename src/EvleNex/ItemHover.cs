using UnityEngine;

namespace EvleNex
{
	/// <summary>
	/// 	Manages the UI context menu Item that appears when
	///		the draggable 3D object is selected
	/// </summary>
	public class ItemHover : MonoBehaviour
	{
		#region SerializeFields
		[SerializeField] UILabel label;
		[SerializeField] UISprite sprite;
		[SerializeField] TweenScale scaleTween;
		[SerializeField] LockToMousePosition lockToMousePos;
		#endregion SerializeFields
		
		#region Class members

		public AnswerNodeController LinkedNode { get; set; }

		/// <summary>
		/// The off-screen spot the hover moves to whenever it is hidden.
		/// </summary>
		private Vector3 RestingPosition = new Vector3(-5000f, -5000f);

		#endregion Class members
		
		#region MonoBehaviour methods
		
		// Use this for initialization
		void Start()
		{
			LinkedNode = null;
			
			if( lockToMousePos && Overwatch.instance != null )
			{
				lockToMousePos.uiCamera = Overwatch.instance.ForegroundCamera;
			}

			if( scaleTween )
			{
				scaleTween.enabled = false;
			}

			// Calling Hide here means the hover starts inactive until an answer is shown.
			Hide();
		}

		#endregion MonoBehaviour methods

		/// <summary>
		/// Clears the UI 3D hover information and resets it to 'sleep'
		/// </summary>
		public void Hide()
		{
			// sprite, label and scaleTween are used here without null checks, so they must be
			// assigned.
			sprite.spriteName = string.Empty;
			label.text = string.Empty;

			transform.position = RestingPosition;
			
			gameObject.SetActive( false );
			
			if( lockToMousePos )
				lockToMousePos.enabled = false;
			
			scaleTween.ResetToBeginning();
		}
		
		/// <summary>
		/// This sets up the hover object based on the picket
		/// node control that it is given from.
		/// </summary>
		/// <param name="answer">Answer.</param>
		public void ShowAndLinkToAnswer( AnswerNodeController answer, bool scaleUp = false )
		{
			// A null answer leaves the hover exactly as it was.
			if( answer == null )
			{
				return;
			}

			if( lockToMousePos )
			{
				lockToMousePos.enabled = true;
			}
			
			LinkedNode = answer;
			
			gameObject.SetActive( true );
			
			if( label )
			{
				label.text = answer.ReturnDetails();
			}
			
			if( sprite )
			{
				sprite.spriteName = LinkedNode.GetSprite();
			}

			if( scaleUp )
			{
				// scaleTween is used unchecked when scaleUp is true.
				scaleTween.PlayForward();
			}

		}
		
		/// <summary>
		/// Ending a drag unlinks the node and resets the scale but leaves the hover visible.
		/// </summary>
		void OnDragEnd()
		{
			LinkedNode = null;
			
			scaleTween.ResetToBeginning();
		}
	}
}
