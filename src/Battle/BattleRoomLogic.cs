using System;
using System.Collections;
using System.Collections.Generic;
using Item;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using UnityEngine;

namespace Battle
{
	/// <summary>
	/// The battle room: joins the server's battle room, runs the battle states one after the other
	/// (InitialisingBattleState to LeavingBattleState) and hands them the server's news. The
	/// combatants sit under this object, so leaving the battle destroys them with it.
	/// </summary>
	public class BattleRoomLogic : Singleton<BattleRoomLogic>, IRoom
	{
		public delegate void StateChangedHandler(string state);
		public delegate void BattleStateHandler(Type stateType);

		private const int NumPlayerSlots = 3;
		private const int NumAllySlots = 3;
		private const int NumEnemySlots = 4;
		private const float SlotSpacing = 2f;
		private const float PartyDistance = 4f;

		/// <summary>
		/// A named step of the battle: each state's type name when it starts, and the steps the
		/// states report themselves ("init", "TurnStart", "SpinnerShow", ...).
		/// </summary>
		public event StateChangedHandler stateChanged;
		public event BattleStateHandler OnBattleStateEnter;
		public event BattleStateHandler OnBattleStateExit;

		public BattleRoomCamera battleRoomCamera;

		private readonly GameEvent<OnMoveSelectedDetails> onMoveSelected = new GameEvent<OnMoveSelectedDetails>();

		private BattleLogicContext context;
		private BaseBattleLogicState currentState;
		private bool timerStarted;

		public ISubscribableGameEvent<OnMoveSelectedDetails> OnMoveSelected
		{
			get { return onMoveSelected; }
		}

		#region IRoom

		public bool SupressSideQuests { get { return true; } }

		public string RoomKey
		{
			get { return context == null ? string.Empty : context.BattleRoom.Name; }
		}

		public string DisplayedName
		{
			get { return context == null ? string.Empty : context.MobData.Name; }
		}

		public bool IsReady
		{
			get { return currentState != null && currentState.IsReady; }
		}

		public void OnObjectMessage(BaseEvent evt)
		{
			var msg = (ISFSObject)evt.Params["message"];
			var sender = (User)evt.Params["sender"];
			if (context == null || msg == null || !msg.ContainsKey("cmd")) return;

			switch (msg.GetUtfString("cmd"))
			{
				// Another player pressed the help button.
				case "help":
					if (currentState != null && currentState.CanShowHelpSignal)
					{
						context.ShowHelpSignal(sender);
					}
					break;
			}
		}

		public void OnConnectionLost(BaseEvent evt)
		{
			Debug.LogWarning("[BATTLE] Connection lost during the battle");
		}

		public void OnUserVariableUpdate(BaseEvent evt)
		{
		}

		/// <summary>
		/// "roundState" tells that the round is over (a new round id or a result); "&lt;name&gt;_status"
		/// carries that player's move results when it holds a "move" (else it only refreshes their
		/// state, e.g. after an aether heal, which the syncs read); "npcs" rescales the enemies while
		/// that is allowed.
		/// </summary>
		public void OnRoomVariableUpdate(BaseEvent evt)
		{
			if (context == null) return;

			var room = (Room)evt.Params["room"];
			if (room == null || room.Name != context.BattleRoom.Name) return;

			var changedVars = (ArrayList)evt.Params["changedVars"];
			foreach (string varName in changedVars)
			{
				if (currentState == null) return;

				if (varName == "roundState")
				{
					RoomVariable roundVar = context.BattleRoom.GetVariable(varName);
					if (roundVar == null) continue;

					// The context's round state is synced by the states themselves; here it is only
					// compared with the news.
					var latest = new RoundState();
					latest.Update(roundVar.GetSFSObjectValue());
					if (latest.CurrentRoundId != context.RoundState.CurrentRoundId || latest.WinState != RoundState.WinStateType.Pending)
					{
						currentState.OnReceivedEndRoundResults();
					}
				}
				else if (varName.EndsWith("_status"))
				{
					User user = context.BattleRoom.GetUserByName(varName.Substring(0, varName.Length - "_status".Length));
					RoomVariable statusVar = context.BattleRoom.GetVariable(varName);
					if (user != null && statusVar != null && statusVar.GetSFSObjectValue().ContainsKey("move"))
					{
						currentState.OnReceivedPcMoveResults(context, user, statusVar.GetSFSObjectValue());
					}
				}
				else if (varName == "npcs" && currentState.CanScaleEnemyHealth)
				{
					context.SyncNpcs(BaseCombatantState.UpdateType.HealthOnly);
				}
			}
		}

		public void OnUserEnterRoom(BaseEvent evt)
		{
			var user = (User)evt.Params["user"];
			if (context == null || user == null || user.IsItMe) return;

			if (currentState != null && currentState.CanShowPlayerEnterOrExit)
			{
				UIGamePanelManager.Instance.TheHUD.ShowFeedback(user.Name + " has joined the battle!");
			}
		}

		public void OnUserExitRoom(BaseEvent evt)
		{
			var user = (User)evt.Params["user"];
			if (context == null || user == null || user.IsItMe) return;

			context.CombatantManager.RemovePc(user);
			if (currentState != null && currentState.CanShowPlayerEnterOrExit)
			{
				UIGamePanelManager.Instance.TheHUD.ShowFeedback(user.Name + " has left the battle!");
			}
		}

		public void OnUserChat(BaseEvent evt)
		{
			var sender = (User)evt.Params["sender"];
			var message = evt.Params["message"] as string;
			if (context == null || sender == null || message == null || message.Length < 4) return;

			// Messages are "TLK text" as in the explorable rooms; emotes have nobody to act them
			// out in battle.
			if (message.Substring(0, 3) != "TLK" || !Singleton<GameCore>.Instance.ChatEnabled) return;

			context.ShowChat(sender, message.Substring(4), sender.IsItMe ? DialogOptions.Originator.player : DialogOptions.Originator.remote);
		}

		/// <summary>
		/// Nobody walks in a battle, so there is no movement to lock.
		/// </summary>
		public void SetPlayerLock(bool locked)
		{
		}

		public void ForcePlayerUnlock()
		{
		}

		#endregion IRoom

		#region Public Methods

		/// <summary>
		/// Asks the server to set the battle up for this mob (INIT_BATTLE_ROOM), then joins it. A
		/// refusal reports onLoaded(false) and shows the error before leaving.
		/// </summary>
		public void InitialiseAndJoinBattleRoom(SFSRoom room, MobData mobData, Action<bool> onLoaded, Action<float> onLoadingProgressChange)
		{
			CreateContext(room, mobData, onLoaded, onLoadingProgressChange);

			var request = new TAInitialiseBattleRoomER(context.SmartFox, ok =>
			{
				if (ok)
				{
					StartStates(new InitialisingBattleState(context));
				}
				else
				{
					FailToInitialise();
				}
			});
			request.InitializeData(mobData);
			// The battle room's own extension sets the battle up.
			if (!request.Send(room))
			{
				FailToInitialise();
			}
		}

		/// <summary>
		/// Joins a battle that another player has already set up.
		/// </summary>
		public void JoinBattleRoom(SFSRoom room, MobData mobData, Action<bool> onLoaded, Action<float> onLoadingProgressChange)
		{
			CreateContext(room, mobData, onLoaded, onLoadingProgressChange);
			StartStates(new InitialisingBattleState(context));
		}

		public void StateChange(string state)
		{
			if (stateChanged != null)
			{
				stateChanged(state);
			}
		}

		/// <summary>
		/// The local player chose a move (an item dropped on a target).
		/// </summary>
		public void OnMoveSelectedHandler(BaseMoveDefn move, ItemDefn item, CombatantViewController target)
		{
			if (context == null || currentState == null) return;

			currentState.OnMoveSelected(context, move, item, target);
			onMoveSelected.Fire(new OnMoveSelectedDetails(move, item, target));
		}

		/// <summary>
		/// Sends the heal to the server; once it accepts, the current state resyncs the healed.
		/// </summary>
		public void OnAetherHeal(BattleHealRequestData data)
		{
			if (context == null) return;

			var request = new TABattleAetherHealER(context.SmartFox, ok =>
			{
				if (ok && currentState != null)
				{
					currentState.OnAetherHeal(context);
				}
			});
			// Requests that name the battle room go to the zone.
			request.InitializeData(context.BattleRoom, data);
			request.Send();
		}

		public Transform GetPlayerTransform()
		{
			if (context == null || context.CombatantManager.Me == null) return null;

			return context.CombatantManager.Me.transform;
		}

		/// <summary>
		/// Chat is open while the battle panel allows it.
		/// </summary>
		public bool CanOpenChat()
		{
			return context != null && context.UiPanel != null && context.UiPanel.IsChatEnabled;
		}

		/// <summary>
		/// Debug: the server wins the battle for the room (DEBUG_AUTO_WIN_BATTLE).
		/// </summary>
		public void AutoWin()
		{
			if (context == null) return;

			var request = new TADebugAutoWinBattle(context.SmartFox, ok =>
			{
				Debug.Log("[BATTLE] Auto win " + (ok ? "accepted" : "refused"));
			});
			request.InitializeData(context.BattleRoom);
			request.Send();
		}

		#endregion Public Methods

		#region Private Methods

		/// <summary>
		/// However the battle ends, the other players see this one out of battle again.
		/// </summary>
		void OnDestroy()
		{
			if (context != null && Singleton<GameCore>.IsCreated)
			{
				Singleton<GameCore>.Instance.SendIsBattling(false);
			}
		}

		private void FailToInitialise()
		{
			Debug.LogError("[BATTLE] Server could not initialise battle with mob \"" + context.MobData.Key + "\"");
			context.OnLoaded(false);
			StartStates(new ErrorBattleState());
		}

		private void CreateContext(SFSRoom room, MobData mobData, Action<bool> onLoaded, Action<float> onLoadingProgressChange)
		{
			StopAllCoroutines();
			timerStarted = false;

			context = new BattleLogicContext(this, Singleton<GameCore>.Instance.SmartFox, room, mobData, onLoaded, onLoadingProgressChange ?? (p => { }));
			context.CombatantManager.InitialiseSlots(
				CreateSlots("PlayerSlots", NumPlayerSlots, -PartyDistance),
				CreateSlots("AllySlots", NumAllySlots, -PartyDistance - SlotSpacing),
				CreateSlots("EnemySlots", NumEnemySlots, PartyDistance));

			if (battleRoomCamera == null && Camera.main != null)
			{
				battleRoomCamera = Camera.main.GetComponent<BattleRoomCamera>();
				if (battleRoomCamera == null)
				{
					battleRoomCamera = Camera.main.gameObject.AddComponent<BattleRoomCamera>();
				}
			}
		}

		/// <summary>
		/// One row of places facing the other side: players and allies on the left, enemies on the
		/// right.
		/// </summary>
		private List<Transform> CreateSlots(string name, int count, float x)
		{
			var root = transform.Find(name);
			if (root == null)
			{
				root = new GameObject(name).transform;
				root.parent = transform;
				root.localPosition = Vector3.zero;
			}

			var slots = new List<Transform>();
			for (int i = 0; i < count; i++)
			{
				var slot = new GameObject(name + "_" + i).transform;
				slot.parent = root;
				slot.localPosition = new Vector3(x, 0f, (i - (count - 1) * 0.5f) * SlotSpacing);
				slot.localRotation = Quaternion.Euler(0f, x < 0f ? 90f : -90f, 0f);
				slots.Add(slot);
			}
			return slots;
		}

		private void StartStates(BaseBattleLogicState firstState)
		{
			StartCoroutine(RunStatesCoroutine(firstState));
		}

		/// <summary>
		/// Runs each state's coroutine to its end, then asks it for the next state, until a state
		/// answers null (LeavingBattleState). The battle room then goes away.
		/// </summary>
		private IEnumerator RunStatesCoroutine(BaseBattleLogicState firstState)
		{
			currentState = firstState;
			while (currentState != null)
			{
				var stateType = currentState.GetType();
				Debug.Log("[BATTLE] Entering state " + stateType.Name);
				StateChange(stateType.Name);
				if (OnBattleStateEnter != null) OnBattleStateEnter(stateType);

				yield return StartCoroutine(currentState.UpdateCoroutine(context));

				BaseBattleLogicState nextState;
				if (currentState.EndedWithNoNetwork)
				{
					Debug.LogError("[BATTLE] Lost the network during the battle");
					nextState = null;
					Singleton<GameCore>.Instance.Reconnect(TransitionRoomMode.GoToStartRoom);
				}
				else
				{
					nextState = currentState.GetNextState(context);
				}

				if (OnBattleStateExit != null) OnBattleStateExit(stateType);

				// The server starts the round clock once this client has joined.
				if (!timerStarted && currentState is JoiningBattleState)
				{
					timerStarted = true;
					new TABattleStartTimerER(context.SmartFox, ok => { }).Send(context.BattleRoom);
				}

				currentState = nextState;
			}

			Debug.Log("[BATTLE] Battle over");
			if (Singleton<GameCore>.Instance.CurrentRoomObject == (IRoom)this)
			{
				Singleton<GameCore>.Instance.NullifyCurrentRoomObject();
			}
			Destroy(gameObject);
		}

		#endregion Private Methods
	}
}
