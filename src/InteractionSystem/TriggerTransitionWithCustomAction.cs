/*
 * Counts down while the player stands inside this collider, then runs the trigger's actions to
 * move to another room. Entering the collider starts nothing by itself. On each OnTriggerStay
 * frame the code checks CanTransition and starts the BeginCountdown coroutine once. That coroutine
 * shows a timer with the target room's name, and after DelayTime minus 0.3 seconds it calls
 * MakeTransition. Leaving the collider or disabling the component stops the coroutine and hides
 * the timer, with startedCountdown shared as the state of these paths.
 */
using UnityEngine;
using System.Collections;


namespace InteractionSystem
{
	namespace Triggers
	{
		[RequireComponent(typeof(Collider))]
		[System.Obsolete("See RoomPortalTrigger and TriggerTransition instead")]
		public class TriggerTransitionWithCustomAction : Trigger
		{
			public string targetRoomID;
			public int DelayTime = 2;
			public TransitionCogController transitionCogController;
			
			bool startedCountdown = false;
			bool playerEnteredWhileTransitioning = false;

            public UIHUDPanel hud;
			
			void OnTriggerEnter(Collider other)
			{
				if (other.tag != "Player")
					return;

				// Records whether a transition was already running on entry. While this stays
				// true, CanTransition refuses, so a player who arrived mid-transition must leave
				// and re-enter before a countdown can start.
				playerEnteredWhileTransitioning = Transition.TransitionManager.IsTransitioning;
			}

			void OnTriggerStay(Collider other)
			{
				if (other.tag != "Player")
					return;

				if (!CanTransition())
					return;

				if (!startedCountdown)
					StartTrigger();

				// Reached only when CanTransition passed, so this hides a busy message left over
				// from an earlier frame that had a pending transaction.
				Requests.RequestManager.Instance.ShowBusyMessage(false);
			}
			
			void OnTriggerExit(Collider other)
			{
				if (other.tag != "Player")
					return;

				if (startedCountdown)
					StopTrigger();

				Requests.RequestManager.Instance.ShowBusyMessage(false);
				playerEnteredWhileTransitioning = false;
			}

			/// <summary>
			/// Allows a transition only when all of these hold: a local user exists, no transition
			/// is running, the player did not enter during one, and no user transaction is pending.
			/// The pending-transaction case also shows the busy message.
			/// </summary>
			private bool CanTransition()
			{
				if( GameCore.Instance.LocalUser == null )
				{
					return false;
				}
				if (Transition.TransitionManager.IsTransitioning || playerEnteredWhileTransitioning)
					return false;
				
				if (Requests.RequestManager.Instance.UserTransactionStack.HasTransactionInProgress)
				{
					Requests.RequestManager.Instance.ShowBusyMessage(true);
					return false;
				}
				
				return true;
			}

			void StartTrigger()
			{
				if (transitionCogController)
					transitionCogController.SetStateToActive(true);
				
				AR_AudioManager.Instance.PlayUIAudio("RoomTransitionSign", string.Empty, false, 0.0f);

				startedCountdown = true;
				
				// Started by name so StopTrigger can stop it with StopCoroutine using the same
				// string.
				StartCoroutine("BeginCountdown");
			}

			void StopTrigger()
			{
				if (transitionCogController)
					transitionCogController.SetStateToActive(false);
				
				// The exit sound plays only when no transition is running, so a stop that comes as
				// a transition begins stays silent.
				if (!Transition.TransitionManager.IsTransitioning)
				{
					AR_AudioManager.Instance.StopUIAudio("RoomTransitionSign", 0.0f);
					AR_AudioManager.Instance.PlayUIAudio("RoomTransitionSignOut", string.Empty, false, 0.0f);
				}
				
				startedCountdown = false;
				
				StopCoroutine ("BeginCountdown");
				
				LevelTransitionController.instance.ShowTimer (false);
			}

			void OnDisable()
			{
				// StopTrigger runs only when GameCore exists, a countdown is active and
				// LevelTransitionController.instance is set, because StopTrigger calls that
				// instance.
				if (GameCore.IsCreated && startedCountdown && LevelTransitionController.instance != null)
					StopTrigger();

				if (Requests.RequestManager.IsCreated)
					Requests.RequestManager.Instance.ShowBusyMessage(false);
			}
			
			IEnumerator BeginCountdown()
			{
				LevelTransitionController.instance.ShowTimer (true);
				int count = DelayTime;
				string roomName = Map.RegionController.GetRoomName(targetRoomID);
				LevelTransitionController.instance.setCountdownTimer (count,roomName,null);
				
				// With DelayTime 2 this waits 1.7 seconds, so MakeTransition runs 0.3 s before the
				// DelayTime handed to the timer display has elapsed.
				yield return new WaitForSeconds (DelayTime - 0.3f);
				MakeTransition();
			}
			
			public void MakeTransition()
			{
				// Conditions are checked again because they can change during the wait. On failure
				// the countdown is cancelled just as if the player had left.
				if (!CanTransition())
				{
					StopTrigger();
					return;
				}
				base.TriggerActions(null);
				LevelTransitionController.instance.ShowTimer (false);
			}
		}
	}	
}
