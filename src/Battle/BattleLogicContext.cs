/*
 * Shared battle state passed to each logic state; it owns the CombatantManager and RoundState and
 * fills them from server room variables. Sync methods read named room variables such as "npcs",
 * "<user>_status", "roundState" and "rewards" and hand each combatant's state object to
 * CombatantManager for an update. After each sweep, the full list goes to CombatantManager's
 * RemoveAllNotFound methods. PlayOut methods follow the same path but ask CombatantManager to play
 * out a turn, with a download timeout derived from the round end time. Construction starts a ping
 * coroutine on the supplied MonoBehaviour that runs while the round's win state is Pending.
 */
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Entities.Variables;
using Sfs2X.Requests;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Battle
{
	public class BattleLogicContext
	{
		public BattleLogicContext(MonoBehaviour mb, SmartFox smartFox, SFSRoom battleRoom, MobData mobData, Action<bool> onLoaded, Action<float> onLoadingProgressChange)
		{
			this.MonoBehaviour = mb;
			this.SmartFox = smartFox;
			this.MobData = mobData;
			this.RoundState = new RoundState();
			this.CombatantManager = new CombatantManager();
			this.AudioManager = AR_AudioManager.Instance;
			this.BattleRoom = battleRoom;
			this.AvatarListener = null;
			this.UiPanel = null;
			this.IsUiCreated = false;
			this.OnLoaded = onLoaded;
			this.onLoadingProgressChange = onLoadingProgressChange;
			// Goes through the setter, so the progress callback fires once with 0 during
			// construction and must not be null.
			this.LoadingProgress = 0f;

			// RoundState is created above before this call because the first loop check reads its
			// WinState.
			MonoBehaviour.StartCoroutine(this.BattlePingCoroutine());
		}

		#region Public Properties

		public MonoBehaviour MonoBehaviour { get; private set; }

		public SmartFox SmartFox { get; private set; }

		public MobData MobData { get; private set; }

		public CombatantManager CombatantManager { get; private set; }

		public RoundState RoundState { get; private set; }

		public XMLNode RewardsNode { get; private set; }

		public string LootTableKey { get; private set; }

		public Dictionary<int, float> BattleStarsRating { get; private set; }

		public int BattleDifficulty { get; private set; }

		public AR_AudioManager AudioManager { get; private set; }

		public SFSRoom BattleRoom { get; private set; }

		public AvatarListenerAdjustment AvatarListener { get; private set; }

		public UIBattlePanel UiPanel { get; private set; }

		private bool IsUiCreated { get; set; }

		public Action<bool> OnLoaded { get; private set; }

		private float loadingProgress;
		private Action<float> onLoadingProgressChange;

		public float LoadingProgress
		{
			get { return loadingProgress; }
			set
			{
				loadingProgress = value;
				// Every assignment forwards the value to the callback passed to the constructor.
				onLoadingProgressChange(value);
			}
		}

		public float StartTime { get; set; }

		#endregion Public Properties

		#region Public Methods

		public enum NpcFilter
		{
			All,
			EnemiesOnly,
			AlliesOnly
		}

		public void SetUiPanel(UIBattlePanel uiPanel)
		{
			if (uiPanel == null) return;
			this.UiPanel = uiPanel;
			this.CombatantManager.SetUiPanel(uiPanel);
		}

		public IEnumerator CreateUICoroutine()
		{
			// Repeated calls return at once; the flag is set only after the HUD exists and has
			// been switched to battle mode.
			if (IsUiCreated) yield break;

			//Create new HUD panel:
			yield return MonoBehaviour.StartCoroutine(UIGamePanelManager.InstantiateUICoroutine(false));

			while (!UIGamePanelManager.Instance.TheHUD) yield return null;
			UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.Battle;

			this.IsUiCreated = true;
		}

		public void SetAvatarListener(AvatarListenerAdjustment avatarListener)
		{
			if (avatarListener == null) return;
			this.AvatarListener = avatarListener;
		}

		public bool TryGetActingUserFromRoomVars(out User user)
		{
			user = null;

			RoomVariable roomVar;
			if (!TryGetRoomVariable("userId", out roomVar)) return false;

			// Expects the "userId" room variable to hold a user id; the result is false when no
			// user in the room has that id.
			user = BattleRoom.GetUserById(((UserVariable)roomVar).GetIntValue());
			return user != null;
		}

		public static bool TryGetUserVariable(string varName, User user, out UserVariable userVar)
		{
			userVar = null;
			if (user == null) return false;

			userVar = user.GetVariable(varName);
			if (userVar != null) return true;

			Debug.LogError("[BATTLE] Could not find user var named \"" + varName + "\" for user \"" + user.Name + "\"");
			return false;
		}

		public void PlayOutUserTurn(User user, ISFSObject result)
		{
			int roundId = this.RoundState.CurrentRoundId;

			ExecuteOnFoundPcState(user, result, stateObj =>
			{
				// A PC's wait budget is the remaining round time plus 10 seconds; NPCs get 20
				// seconds on top.
				var maxTimeToWaitForMoveDownload = CalculateMaxTimeToWaitForMoveDownload(true);

				CombatantManager.PlayOutPcTurn(
					MonoBehaviour, user, roundId, stateObj,
					maxTimeToWaitForMoveDownload, BattleRoom);
			});
		}

		public void PlayOutUserTurns()
		{
			int roundId = this.RoundState.CurrentRoundId;

			ExecuteOnAllFoundPcStates((user, stateObj) =>
			{
				var maxTimeToWaitForMoveDownload = CalculateMaxTimeToWaitForMoveDownload(true);

				CombatantManager.PlayOutPcTurn(
					MonoBehaviour, user, roundId, stateObj,
					maxTimeToWaitForMoveDownload, BattleRoom);
			});
		}

		public void PlayOutNpcTurns(NpcFilter filter = NpcFilter.All)
		{
			int roundId = this.RoundState.CurrentRoundId;

			ExecuteOnAllFoundNpcStates(stateObj =>
			{
				var maxTimeToWaitForMoveDownload = CalculateMaxTimeToWaitForMoveDownload(false);

				CombatantManager.PlayOutNpcTurn(
					MonoBehaviour, roundId, stateObj,
					maxTimeToWaitForMoveDownload, BattleRoom);
			}, filter);
		}

		public void SyncUser(User user, ISFSObject result)
		{
			CombatantViewController cvc;

			ExecuteOnFoundPcState(user, result, stateObj =>
			{
				// The state comes from the result object passed in, not from a room variable, and
				// all fields are updated.
				CombatantManager.UpdatePc(user, stateObj, BaseCombatantState.UpdateType.All, BattleRoom, out cvc);
			});
		}

		public void SyncUsers(BaseCombatantState.UpdateType updateType)
		{
			CombatantViewController cvc;

			ExecuteOnAllFoundPcStates((u, stateObj) =>
			{
				CombatantManager.UpdatePc(u, stateObj, updateType, BattleRoom, out cvc);
			});
		}

		/// <summary>
		/// Collects only combatants whose health update UpdatePc or UpdateNpc reported as applied;
		/// PCs come first, then allied NPCs, and enemies are skipped.
		/// </summary>
		public List<CombatantViewController> SyncForAetherHeal()
		{
			CombatantViewController cvc;
			var combatants = new List<CombatantViewController>();

			ExecuteOnAllFoundPcStates((u, stateObj) =>
			{
				if (CombatantManager.UpdatePc(u, stateObj, BaseCombatantState.UpdateType.HealthOnly, BattleRoom, out cvc))
				{
					combatants.Add(cvc);
				}
			});

			ExecuteOnAllFoundNpcStates(stateObj =>
			{
				if (CombatantManager.UpdateNpc(stateObj, BaseCombatantState.UpdateType.HealthOnly, BattleRoom, out cvc))
				{
					combatants.Add(cvc);
				}
			}, NpcFilter.AlliesOnly);

			return combatants;
		}

		public void SyncCombatants(BaseCombatantState.UpdateType updateType)
		{
			CombatantViewController cvc;
			SyncUsers(updateType);

			ExecuteOnAllFoundNpcStates(stateObj =>
			{
				CombatantManager.UpdateNpc(stateObj, updateType, BattleRoom, out cvc);
			}, NpcFilter.All);
		}

		public void SyncNpcs(BaseCombatantState.UpdateType updateType)
		{
			CombatantViewController cvc;

			ExecuteOnAllFoundNpcStates(stateObj =>
			{
				CombatantManager.UpdateNpc(stateObj, updateType, BattleRoom, out cvc);
			}, NpcFilter.All);
		}

		public void SyncRoundState()
		{
			RoomVariable roomVar;
			if (TryGetRoomVariable("roundState", out roomVar))
			{
				// The ping loop reads WinState and the download timeout reads RoundEndTime from
				// this RoundState; nothing changes if the variable is missing.
				RoundState.Update(((UserVariable)roomVar).GetSFSObjectValue());
			}
		}

		public void SyncRewardsNode()
		{
			RoomVariable roomVar;
			if (TryGetRoomVariable("rewards", out roomVar))
			{
				RewardsNode = Xml.XMLNodeHandler.convert(((UserVariable)roomVar).GetStringValue());
			}
		}

		public void SyncLootTable()
		{
			RoomVariable roomVar;
			if (TryGetRoomVariable("lootTableKey", out roomVar))
			{
				LootTableKey = ((UserVariable)roomVar).GetStringValue();
			}
		}

		public void SyncBattleStarsRating()
		{
			// Entries are merged into the existing dictionary, so ids absent from a later update
			// keep their previous rating.
			if (BattleStarsRating == null) BattleStarsRating = new Dictionary<int, float>();

			RoomVariable roomVar;
			if (TryGetRoomVariable("stars", out roomVar))
			{
				ISFSArray entries = ((UserVariable)roomVar).GetSFSArrayValue();
				// Each array element is cast to SFSObject and must carry an int "id" and a float
				// "rating".
				foreach (SFSObject entry in entries)
				{
					var id = entry.GetInt("id");
					var rating = entry.GetFloat("rating");
					BattleStarsRating[id] = rating;
				}
			}
		}

		public void SyncDifficulty()
		{
			RoomVariable roomVar;
			if (TryGetRoomVariable("difficulty", out roomVar))
			{
				BattleDifficulty = ((UserVariable)roomVar).GetIntValue();
			}
		}

		public void ShowHelpSignal(User user)
		{
			this.ShowChat(user, "HELP!!!", DialogOptions.Originator.npc);
		}

		public void ShowChat(User user, string message, DialogOptions.Originator originator = DialogOptions.Originator.npc)
		{
			CombatantViewController target = null;
			if (!CombatantManager.TryFindController(user, out target))
			{
				return;
			}

			var bubbleLayout = "exclaimsmall";

			target.Speak(message, false, originator, bubbleLayout);
		}

		public void SetUserBattleState(string value)
		{
			// Applies the state locally through BattleRoomLogic before sending
			// BATTLE_SET_BATTLESTATE with the value under "battleState".
			SFSObject package = new SFSObject();
			package.PutUtfString("battleState", value);

			Singleton<BattleRoomLogic>.Instance.StateChange(value);

			Singleton<GameCore>.Instance.SmartFox.Send(new ExtensionRequest("BATTLE_SET_BATTLESTATE", package, BattleRoom));
		}

		#endregion Public Methods

		#region Private Methods

		#region Util Methods

		public bool TryGetRoomVariable(string varName, out RoomVariable roomVar)
		{
			roomVar = null;
			// A warning is logged only when the room exists but lacks the variable; a null room
			// returns false without logging.
			if (BattleRoom == null) return false;

			roomVar = BattleRoom.GetVariable(varName);
			if (roomVar != null) return true;

			Debug.LogWarning("[BATTLE] Could not find room var named \"" + varName + "\"");
			return false;
		}

		private bool TryGetPcArr(out ISFSArray arr)
		{
			arr = null;

			RoomVariable roomVar;
			if (!TryGetRoomVariable("pcs", out roomVar)) return false;

			arr = ((UserVariable)roomVar).GetSFSArrayValue();
			return arr != null && arr.Count > 0;
		}

		private static bool TryFindPcObj(ISFSArray pcObjs, int combatantId, out ISFSObject obj)
		{
			obj = null;

			// -1 is the no-combatant id, so it never matches; the first object whose id matches
			// wins.
			if (combatantId == -1) return false;
			if (pcObjs == null || pcObjs.Count <= 0) return false;

			int cId;
			for (int i = 0; i < pcObjs.Count; i++)
			{
				var curObj = pcObjs.GetSFSObject(i);
				if (!PlayableCombatantState.TryGetCombatantId(curObj, out cId)) continue;
				if (combatantId != cId) continue;

				obj = curObj;
				break;
			}

			return obj != null;
		}

		#endregion Util Methods

		private IEnumerator BattlePingCoroutine()
		{
			// Pings every 5 seconds; the win state is checked again after each wait.
			while (this.RoundState.WinState == RoundState.WinStateType.Pending)
			{
				SmartFox.Send(new ExtensionRequest("BATTLE_PING", new SFSObject(), BattleRoom));

				yield return new WaitForSeconds(5.0f);
			}
		}

		private float CalculateMaxTimeToWaitForMoveDownload(bool isPlayer)
		{
			// Example: with the round ending 30 s from now, a PC gets 40 s and an NPC 50 s; a
			// round already 15 s past its end gives a PC -5 s.
			var roundTimeRemaining = (float)(RoundState.RoundEndTime - Singleton<GameCore>.Instance.CurrentTime).TotalSeconds;
			var bufferTime = isPlayer ? 10f : 20f;

			return roundTimeRemaining + bufferTime;
		}

		private void ExecuteOnAllFoundNpcStates(Action<ISFSObject> onFoundLatestState, NpcFilter filter)
		{
			RoomVariable roomVar;
			if (!TryGetRoomVariable("npcs", out roomVar)) return;

			var arr = ((UserVariable)roomVar).GetSFSArrayValue();
			// A missing or empty array returns before the removal step, so CombatantManager is not
			// called at all.
			if (arr == null || arr.Count <= 0) return;

			for (int i = 0; i < arr.Count; i++)
			{
				var stateObj = arr.GetSFSObject(i);
				if (stateObj == null) continue;

				bool isAlly;
				// NPC objects without a readable ally flag are skipped under every filter,
				// including All.
				if (!NonPlayableCombatantState.TryGetIsAlly(stateObj, out isAlly)) continue;
				if (filter == NpcFilter.EnemiesOnly && isAlly) continue;
				if (filter == NpcFilter.AlliesOnly && !isAlly) continue;

				onFoundLatestState(stateObj);
			}

			// CombatantManager gets the whole unfiltered array after all callbacks have run,
			// whatever the filter.
			CombatantManager.RemoveAllNotFoundNpcs(arr);
		}

		private void ExecuteOnFoundPcState(User user, ISFSObject result, Action<ISFSObject> onFoundLatestState)
		{
			if (user == null || onFoundLatestState == null) return;

			// Membership is checked by reference against the room's user list; a user who has left
			// is removed from CombatantManager instead of being updated.
			bool stillInRoom = BattleRoom.UserList.Exists(u =>
			{
				return u == user;
			});

			if (stillInRoom)
			{
				int combatantId;
				// A user without a combatant id is ignored; the id is not passed on, and the
				// callback gets the result object as received.
				if (!PlayableCombatantState.TryGetCombatantId(user, out combatantId)) return;

				//By now there should always be some form of combatant obj for the user arriving in battle
				//because in the turn engine they already create one from csr
				//and they are just sent here along with their response.
				onFoundLatestState(result);
			}
			else
			{
				CombatantManager.RemovePc(user);
			}
		}

		private void ExecuteOnAllFoundPcStates(Action<User, ISFSObject> onFoundLatestState)
		{
			if (onFoundLatestState == null) return;

			// Loop each user and update their state
			List<User> playersInBattle = BattleRoom.UserList;
			foreach (User user in playersInBattle)
			{
				// Each user's state lives in a room variable named after the user plus "_status";
				// users without one are logged and skipped but stay in the list passed to
				// RemoveAllNotFoundPcs.
				RoomVariable roomVar = this.BattleRoom.GetVariable(user.Name + "_status");
				if (roomVar == null)
				{
					Debug.LogError("USERS _STATUS VAR IS NULL " + user.Name);
					continue;
				}

				onFoundLatestState(user, roomVar.GetSFSObjectValue());
			}

			CombatantManager.RemoveAllNotFoundPcs(playersInBattle);
		}

		#endregion Private Methods
	}
}
