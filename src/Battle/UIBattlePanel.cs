using System;
using System.Collections;
using Sfs2X.Entities;
using UnityEngine;

namespace Battle
{
	/// <summary>
	/// The battle's own UI: spinner, round timer, help, run and chat buttons, and the parent of the
	/// combatants' health bars.
	/// </summary>
	public class UIBattlePanel : UIGamePanel
	{
		[SerializeField] private SpinnerController spinner;
		[SerializeField] private GameObject healthBarPrefab;
		[SerializeField] private GameObject healthBarParent;
		[SerializeField] private GameObject timerRoot;
		[SerializeField] private TimerHandController timerHand;
		[SerializeField] private UILabel timerLabel;
		[SerializeField] private GameObject helpButton;
		[SerializeField] private GameObject runButton;
		[SerializeField] private GameObject chatButton;

		private Coroutine timerCoroutine;
		private bool isChatEnabled = true;

		public SpinnerController Spinner
		{
			get { return spinner; }
		}

		public bool IsChatEnabled
		{
			get { return isChatEnabled; }
		}

		/// <summary>
		/// The bar is made from the prefab under the bars' parent; without a prefab it is a bare
		/// object holding only the component.
		/// </summary>
		public UIHealthBar CreateHealthBar(CombatantViewController combatant)
		{
			GameObject parent = healthBarParent ? healthBarParent : gameObject;
			GameObject bar;
			if (healthBarPrefab)
			{
				bar = NGUITools.AddChild(parent, healthBarPrefab);
			}
			else
			{
				bar = new GameObject();
				bar.transform.parent = parent.transform;
			}
			bar.name = "HealthBar_" + combatant.Id;

			UIHealthBar healthBar = bar.GetComponent<UIHealthBar>();
			if (healthBar == null) healthBar = bar.AddComponent<UIHealthBar>();
			return healthBar;
		}

		public void EnableHelpUi(bool enable)
		{
			if (helpButton) helpButton.SetActive(enable);
		}

		public void EnableRunUi(bool enable)
		{
			if (runButton) runButton.SetActive(enable);
		}

		/// <summary>
		/// While chat is off the chat panel can't be opened (BattleRoomLogic.CanOpenChat).
		/// </summary>
		public void EnableChat(bool enable, bool hideChatPanel)
		{
			isChatEnabled = enable;
			if (chatButton) chatButton.SetActive(enable);
			if (hideChatPanel) HideChatPanel();
		}

		public void HideChatPanel()
		{
			UIChatPanel chatPanel = FindObjectOfType<UIChatPanel>();
			if (chatPanel) chatPanel.Hide();
		}

		/// <summary>
		/// Counts the round's seconds down on the clock; when they are up, onTimeUp runs once.
		/// A new timer replaces the running one.
		/// </summary>
		public void ShowTimerUi(float seconds, Action onTimeUp)
		{
			HideTimerUi();
			if (timerRoot) timerRoot.SetActive(true);
			timerCoroutine = StartCoroutine(TimerCoroutine(seconds, onTimeUp));
		}

		public void HideTimerUi()
		{
			if (timerCoroutine != null)
			{
				StopCoroutine(timerCoroutine);
				timerCoroutine = null;
			}
			if (timerRoot) timerRoot.SetActive(false);
		}

		/// <summary>
		/// Asks the other players for help (BATTLE_HELP_SIGNAL); once per round.
		/// </summary>
		public void OnHelpButtonPress()
		{
			var room = Singleton<GameCore>.Instance.SmartFox.LastJoinedRoom as SFSRoom;
			var request = new TABattleHelpSignal(Singleton<GameCore>.Instance.SmartFox, ok => { });
			// The request names the battle room, so it goes to the zone.
			request.InitializeData(room);
			request.Send();
			EnableHelpUi(false);
		}

		/// <summary>
		/// Runs from the battle: the battle ends for this player, who goes back to the start room.
		/// </summary>
		public void OnRunButtonPress()
		{
			EnableRunUi(false);
			if (BattleRoomLogic.IsCreated)
			{
				if (Singleton<GameCore>.Instance.CurrentRoomObject == (IRoom)BattleRoomLogic.Instance)
				{
					Singleton<GameCore>.Instance.NullifyCurrentRoomObject();
				}
				Destroy(BattleRoomLogic.Instance.gameObject);
			}
			Singleton<GameCore>.Instance.BeginRoomTransition(TransitionRoomMode.GoToStartRoom);
		}

		private IEnumerator TimerCoroutine(float seconds, Action onTimeUp)
		{
			float startTime = Time.realtimeSinceStartup;
			float total = Mathf.Max(seconds, 0.01f);
			while (true)
			{
				float elapsed = Time.realtimeSinceStartup - startTime;
				float left = Mathf.Max(0f, seconds - elapsed);
				if (timerHand) timerHand.UpdateHand(Mathf.Clamp01(elapsed / total));
				if (timerLabel) timerLabel.text = Mathf.CeilToInt(left).ToString();
				if (left <= 0f) break;
				yield return null;
			}

			timerCoroutine = null;
			if (onTimeUp != null) onTimeUp();
		}
	}
}
