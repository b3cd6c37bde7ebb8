/*
 * Handles a portal volume the player walks into. While the player stays inside and CanTransition
 * allows it, a countdown coroutine shows the level timer and plays a sign sound; after 1.7 seconds
 * it either moves to targetRoomID or broadcasts OnTransition to a target object. Leaving the
 * volume cancels the countdown. Flags recorded on entry block the portal if the player arrived
 * during a scene transition or while a request transaction was in progress, and a started
 * countdown blocks it until the player leaves or FlushTransition runs. When fogLocked is set, a
 * blocker object is shown and the portal disabled while the room fog exceeds fogLevelCutover.
 */
using UnityEngine;
using System.Collections;
using Transition;
using Map;
using Requests;

public class RoomPortalTrigger : MonoBehaviour
{
	private enum PortalMode
	{
		ChangeRoom = 0,
		SendMessage = 1,
	}

	[SerializeField] private PortalMode	mode			= PortalMode.ChangeRoom;
	[SerializeField] private GameObject	sendMessageTarget	= null;
	
	public TransitionCogController	transitionCogController	= null;
	public string					targetRoomID			= null;
	public string					targetSpawnName			= null;
	[System.Obsolete]
	public bool						checkTutorial			= false;

	public bool fogLocked = false;
	public float fogLevelCutover;
	public GameObject fogBlocker;

	/// <summary>
	/// Mirrors the blocker's active state so Update calls SetActive only when the fog crosses the
	/// cut-over.
	/// </summary>
	private bool isFogLocked = false;

	#region Init
	void Start()
	{
		if( transitionCogController == null )
		{
			transitionCogController = GetComponentInChildren<TransitionCogController>();
		}

		// Fog Stuff Check
		if( fogLocked && fogBlocker != null )
		{
			// The initial state is set both ways, so the blocker matches the current fog whatever
			// its saved active state was.
			if( ExplorableRoomLogic.instance.fogController.fogLevel > fogLevelCutover )
			{
				fogBlocker.SetActive( true );
				isFogLocked = true;
			}
			else
			{ 
				fogBlocker.SetActive( false );
				isFogLocked = false;
			}
		}
	}

	void Update()
	{
		// Fog Stuff Check
		if( fogLocked && fogBlocker != null )
		{
			if( ExplorableRoomLogic.instance.fogController.fogLevel > fogLevelCutover )
			{
				if( !isFogLocked )
				{
					fogBlocker.SetActive( true );
					isFogLocked = true;
				}
			}
			else
			{
				if( isFogLocked )
				{
					fogBlocker.SetActive( false );
					isFogLocked = false;
				}
			}
		}
	}
	#endregion Init <<

	#region Collision Events

	// Vars for tracking input
	private bool startedCountdown				= false;
	/// <summary>
	/// This flag is refreshed only on enter, so a player who arrived mid-transition must leave and
	/// re-enter before the portal works.
	/// </summary>
	private bool playerEnteredWhileTransitioning= false;
	/// <summary>
	/// Cleared when the transaction finishes while the player is still inside, and on exit.
	/// </summary>
	private bool playerEnteredDuringTransaction = false;
	/// <summary>
	/// Set when a countdown starts and cleared on exit or by FlushTransition, so one visit triggers
	/// at most one countdown.
	/// </summary>
	private bool hasTransitionedSinceEntering	= false;


	private void OnTriggerEnter( Collider other )
	{
		if( other.tag == "Player" )
		{
			playerEnteredWhileTransitioning = TransitionManager.IsTransitioning;

			if( Singleton<RequestManager>.Instance.UserTransactionStack.HasTransactionInProgress )
			{
				playerEnteredDuringTransaction = true;

				// The busy message is not shown over a running scene transition.
				if( !TransitionManager.IsTransitioning )
				{
					Singleton<RequestManager>.Instance.ShowBusyMessage( true );
				}
			}
		}
	}

	private void OnTriggerStay( Collider other )
	{
		if( other.tag != "Player" )
		{
			return;
		}

		// Once the transaction ends, the busy message is removed, and the same call can go on to
		// start the countdown.
		if( !Singleton<RequestManager>.Instance.UserTransactionStack.HasTransactionInProgress && playerEnteredDuringTransaction )
		{
			playerEnteredDuringTransaction = false;

			Singleton<RequestManager>.Instance.ShowBusyMessage( false );
		}

		// OnTriggerStay fires on every physics step while the player is inside; StartTrigger
		// ignores calls while a countdown is running.
		if( CanTransition() )
		{
			StartTrigger();
		}
	}

	private void OnTriggerExit( Collider other )
	{
		if( other.tag != "Player" )
		{
			return;
		}

		hasTransitionedSinceEntering = false;
		playerEnteredDuringTransaction = false;
		Singleton<RequestManager>.Instance.ShowBusyMessage( false );

		if( startedCountdown )
		{
			StopTrigger( false );
		}
	}
	#endregion Collision Events <<

	private bool CanTransition()
	{
		// Any one failing condition keeps the portal shut for this step. The fog and transition
		// checks are re-evaluated on every call, while the entry flags change only on enter, exit
		// or flush.
		if( fogLocked && ExplorableRoomLogic.instance.fogController.fogLevel > fogLevelCutover )
		{
			return false;
		}

		if( Singleton<GameCore>.Instance.LocalUser == null )
		{
			return false;
		}

		if( TransitionManager.IsTransitioning || playerEnteredWhileTransitioning
			|| playerEnteredDuringTransaction || hasTransitionedSinceEntering )
		{
			return false;
		}

		return true;
	}

	// Countdown Coroutine stuff
	private void StartTrigger()
	{
		if( startedCountdown )
		{
			return;
		}

		
		hasTransitionedSinceEntering = true;

		if( transitionCogController )
		{
			transitionCogController.SetStateToActive( true );
		}

		AR_AudioManager.Instance.PlayUIAudio( "RoomTransitionSign" );
		startedCountdown = true;
		// Started by name so that StopCoroutine("BeginCountdown") in StopTrigger can stop it;
		// Unity stops coroutines by name only if they were started by name.
		StartCoroutine( "BeginCountdown" );
	}

	private void StopTrigger( bool onSuccess )
	{
		if( transitionCogController )
		{
			transitionCogController.SetStateToActive( false );
		}

		LevelTransitionController.instance.ShowTimer( false );

		// Only a cancelled countdown stops the sign sound and plays the sign-out sound.
		if( !onSuccess )
		{
			AR_AudioManager.Instance.StopUIAudio( "RoomTransitionSign" );
			AR_AudioManager.Instance.PlayUIAudio( "RoomTransitionSignOut" );
		}

		startedCountdown = false;
		StopCoroutine( "BeginCountdown" );
	}

	private void OnDisable()
	{
		// Stops a running countdown only if GameCore and the transition controller still exist,
		// since StopTrigger uses the controller.
		if( Singleton<GameCore>.IsCreated && startedCountdown && LevelTransitionController.instance != null )
		{
			StopTrigger( false );
		}

		if( Singleton<RequestManager>.IsCreated )
		{
			// Clears any busy message this portal may have shown.
			Singleton<RequestManager>.Instance.ShowBusyMessage( false );
		}
	}

	private IEnumerator BeginCountdown()
	{		
		LevelTransitionController.instance.ShowTimer( true );
		string roomName = RegionController.GetRoomName( targetRoomID );
		LevelTransitionController.instance.setCountdownTimer( 2, roomName, this );
		// If StopTrigger stops the coroutine during this wait, Transition never runs.
		yield return new WaitForSeconds(1.7f);
		Transition();
	}
	// End of Countdown Stuff

	public void MakeTransition()
	{
		// Public entry that skips both the countdown and the CanTransition checks.
		Transition();
	}

	private void Transition()
	{
		// Resets the cog, the timer and the countdown state as a success, so no cancel sound
		// plays.
		StopTrigger(true);

		switch( mode )
		{
			case PortalMode.ChangeRoom:

				{
					// ChangeRoom asks GameCore for transition data for the target room and spawn
					// point and hands it to TransitionManager.
					ExplorableRoomTransitionData data = Singleton<GameCore>.Instance.GetExplorableRoomTransitionData( targetRoomID, targetSpawnName );
					TransitionManager.GoToExplorableRoom( data );
					break;
				}

			case PortalMode.SendMessage:

				if( sendMessageTarget )
				{
					// DontRequireReceiver lets the broadcast pass silently when no component
					// handles OnTransition. An unset target makes this mode do nothing.
					sendMessageTarget.BroadcastMessage("OnTransition", SendMessageOptions.DontRequireReceiver);
				}
				break;
		}
	}

	// Flushes a transition after the channel is closed if the player is still in trigger area
	public void FlushTransition()
	{
		StopTrigger(true);
		// Clearing this lets a player who is still standing in the volume start a new countdown.
		hasTransitionedSinceEntering = false;

		SphereCollider collider = GetComponent<SphereCollider>();

		// Toggle the collider to reinit the "hold" timer
		if( collider && collider.enabled )
		{
			collider.enabled = false;
			collider.enabled = true;
		}
	}
}
