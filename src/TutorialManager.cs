using System.Collections.Generic;
using UnityEngine;
using Item;
using Battle;

/// <summary>
/// The HUD's tutorial: which lessons are still taught, and where the tap pointer (TapHelper) and
/// the path arrow (ArrowHelper) point. NGUI targets get only the pointer; world targets get the
/// arrow in an explorable room, which shows the pointer once the player is close; inventory
/// targets point at the item's slot on the inventory bar.
/// </summary>
public class TutorialManager : MonoBehaviour
{
	public TapHelper tapHelper;
	public ArrowHelper arrowHelper;
	public IntermediaryBattle intermediaryBattle;
	public IntermediaryCrafting intermediaryCrafting;

	// Optional label shown beside the pointer with a target's text.
	public UILabel hintLabel;

	public float DialogHelperDelay = 3f;

	// The lessons still taught belong to the player, not to one room's HUD (each room makes its own):
	// they are kept on the device (PlayerPrefs), so a lesson learnt, or the tutorial switched off,
	// stays so in the next room.
	// The battle lesson taught next: 0 drag a weapon onto an enemy, 1 open an enemy's info, 2 open
	// a weapon's info; 3 and above: done.
	public int teachingBattle
	{
		get { return PlayerPrefs.GetInt("TutorialManager.teachingBattle", 0); }
		set { PlayerPrefs.SetInt("TutorialManager.teachingBattle", value); }
	}
	public bool teachingCrafting { get { return IsTeaching("Crafting"); } set { SetTeaching("Crafting", value); } }
	public bool teachingHUDInteraction { get { return IsTeaching("HUDInteraction"); } set { SetTeaching("HUDInteraction", value); } }
	public bool teachingQuestInteraction { get { return IsTeaching("QuestInteraction"); } set { SetTeaching("QuestInteraction", value); } }
	public bool teachingBanterInteraction { get { return IsTeaching("BanterInteraction"); } set { SetTeaching("BanterInteraction", value); } }

	private HUDMode mode = HUDMode.Explorable;
	private BattleRoomLogic subscribedBattle;

	/// <summary>
	/// Points at a GameObject. isNguiTarget: a UI widget, pointed at directly; otherwise a world
	/// object. isAttackingEnemies picks the primary gesture (tap, left click) over the secondary
	/// one (hold, right click); singleClick a single tap over repeated taps.
	/// </summary>
	public void SetTarget(GameObject target, bool isNguiTarget = false, float delay = 0f, Vector3 offset = default(Vector3), string text = null, bool isAttackingEnemies = true, bool singleClick = false)
	{
		if (target == null)
		{
			RemoveTarget();
			return;
		}

		Prepare(text, isAttackingEnemies, singleClick);

		if (isNguiTarget)
		{
			ClearWorldTarget();
			tapHelper.SetTapHelpersNguiTarget(target, delay, offset);
		}
		else if (UseArrow)
		{
			arrowHelper.UpdatePlayers3dTarget(target, delay, offset);
		}
		else
		{
			ClearWorldTarget();
			tapHelper.SetTapHelpersTarget(target, offset);
			tapHelper.tapSymbol.SetActive(false);
			ShowPointerAfter(delay);
		}
	}

	/// <summary>
	/// Points at a position in the tutorial panel's own coordinates.
	/// </summary>
	public void SetTarget(Vector3 position, float delay = 0f, bool performPrimary = true)
	{
		Prepare(null, performPrimary, false);
		ClearWorldTarget();
		tapHelper.SetTapHelpers2dTarget(position);
		if (delay > 0f)
		{
			tapHelper.tapSymbol.SetActive(false);
			ShowPointerAfter(delay);
		}
	}

	/// <summary>
	/// Points at the inventory slot of the first held item of the category, turning the bar to it.
	/// Without such an item nothing is pointed at.
	/// </summary>
	public void SetTarget(ItemCategory category, float delay, Vector3 offset, string text, bool performPrimary, bool singleClick)
	{
		string itemKey = FindInventoryItemKey(category);
		if (itemKey == null)
		{
			RemoveTarget(false);
			return;
		}

		Prepare(text, performPrimary, singleClick);
		ClearWorldTarget();
		ScrollInventoryTo(itemKey);
		tapHelper.SetTapHelpersInventoryTarget(itemKey, delay, offset);
		tapHelper.tapSymbol.SetActive(false);
		ShowPointerAfter(delay);
	}

	/// <summary>
	/// Shows the item being dragged from the inventory bar onto target.
	/// </summary>
	public void SetInventoryDragTarget(string itemKey, GameObject target, float delay = 0f)
	{
		if (string.IsNullOrEmpty(itemKey) || target == null)
		{
			RemoveTarget();
			return;
		}

		Prepare(null, true, true);
		if (UseArrow)
		{
			arrowHelper.UpdatePlayers3dTarget(target, delay);
		}
		else
		{
			ClearWorldTarget();
		}
		ScrollInventoryTo(itemKey);
		tapHelper.SetDragHelper(itemKey, target, delay);
	}

	public void SetInventoryDragTarget(ItemCategory category, GameObject target, float delay = 0f)
	{
		string itemKey = FindInventoryItemKey(category);
		if (itemKey == null)
		{
			RemoveTarget(false);
			return;
		}
		SetInventoryDragTarget(itemKey, target, delay);
	}

	/// <summary>
	/// Hides the pointer and cancels any pending one. removeWorldTarget also drops the arrow's
	/// world target; without it the arrow keeps its target for when the view returns.
	/// </summary>
	public void RemoveTarget(bool removeWorldTarget = true)
	{
		CancelInvoke("ShowDelayedPointer");
		tapHelper.SetHelperStateOff();
		if (hintLabel != null)
		{
			hintLabel.gameObject.SetActive(false);
		}
		if (removeWorldTarget)
		{
			ClearWorldTarget();
		}
	}

	/// <summary>
	/// Switching off hides the pointer and the arrow and stops the pointer from following its
	/// target; the next target switches it on again.
	/// </summary>
	public void switchOnTapHelper(bool on)
	{
		tapHelper.enabled = on;
		if (!on)
		{
			CancelInvoke("ShowDelayedPointer");
			tapHelper.ShowPointer(false);
			arrowHelper.CancelInvoke();
			arrowHelper.HideHelperArrow();
		}
	}

	/// <summary>
	/// Called by the HUD on each mode change. A new mode drops a pointer at a widget and hides the
	/// world pointer and the arrow outside explorable mode; the battle lessons listen to the
	/// battle while the HUD is in battle mode.
	/// </summary>
	public void UpdateMode(HUDMode newMode)
	{
		if (tapHelper == null || arrowHelper == null)
		{
			mode = newMode;
			return;
		}
		if (newMode != mode)
		{
			mode = newMode;
			CancelInvoke("ShowDelayedPointer");
			// A pointer at a widget belongs to the view that is gone; a world target waits for the
			// explorable view to come back.
			TapHelper.HelperStates state = TapHelper.state;
			if (state == TapHelper.HelperStates.TapWorldObject)
			{
				tapHelper.tapSymbol.SetActive(false);
			}
			else if (state != TapHelper.HelperStates.Off && state != TapHelper.HelperStates.Drag)
			{
				tapHelper.SetHelperStateOff();
			}
		}

		// The path arrow only leads the player through an explorable room.
		bool explorable = mode == HUDMode.Explorable;
		if (!explorable && (arrowHelper.arrowHelperShowing || arrowHelper.arrowHelperDelay))
		{
			arrowHelper.CancelInvoke();
			arrowHelper.HideHelperArrow();
		}
		arrowHelper.enabled = explorable;

		UnsubscribeBattle();
		if (mode == HUDMode.Battle && teachingBattle <= 2 && intermediaryBattle != null && BattleRoomLogic.instance != null)
		{
			subscribedBattle = BattleRoomLogic.instance;
			subscribedBattle.stateChanged += intermediaryBattle.StateChanged;
			UIGamePanelManager.Instance.OnShow.Subscribe(intermediaryBattle.HandlePanelShow);
		}
	}

	void OnDestroy()
	{
		UnsubscribeBattle();
	}

	private void UnsubscribeBattle()
	{
		if (subscribedBattle == null)
		{
			return;
		}
		subscribedBattle.stateChanged -= intermediaryBattle.StateChanged;
		if (UIGamePanelManager.Instance != null)
		{
			UIGamePanelManager.Instance.OnShow.Unsubscribe(intermediaryBattle.HandlePanelShow);
		}
		subscribedBattle = null;
	}

	private static bool IsTeaching(string lesson)
	{
		return PlayerPrefs.GetInt("TutorialManager.teaching" + lesson, 1) == 1;
	}

	private static void SetTeaching(string lesson, bool on)
	{
		PlayerPrefs.SetInt("TutorialManager.teaching" + lesson, on ? 1 : 0);
	}

	// The path arrow needs an explorable room with a player to walk from.
	private bool UseArrow
	{
		get { return ExplorableRoomLogic.instance != null && mode == HUDMode.Explorable; }
	}

	private void Prepare(string text, bool performPrimary, bool singleClick)
	{
		CancelInvoke("ShowDelayedPointer");
		switchOnTapHelper(true);
		if (tapHelper.tutorialTapIconController != null)
		{
			tapHelper.tutorialTapIconController.performPrimary = performPrimary;
			tapHelper.tutorialTapIconController.singleClick = singleClick;
		}
		if (hintLabel != null)
		{
			hintLabel.text = text ?? string.Empty;
			hintLabel.gameObject.SetActive(!string.IsNullOrEmpty(text));
		}
	}

	private void ClearWorldTarget()
	{
		arrowHelper.CancelInvoke();
		arrowHelper.UpdatePlayers3dTarget(null);
	}

	private void ShowPointerAfter(float delay)
	{
		if (delay > 0f)
		{
			Invoke("ShowDelayedPointer", delay);
		}
		else
		{
			ShowDelayedPointer();
		}
	}

	// Shows the pointer for the current target, unless it was switched off meanwhile.
	private void ShowDelayedPointer()
	{
		if (TapHelper.state == TapHelper.HelperStates.Off || !tapHelper.enabled)
		{
			return;
		}
		if (TapHelper.state == TapHelper.HelperStates.TapWorldObject)
		{
			tapHelper.ShowPointer(true);
		}
		else
		{
			tapHelper.tapSymbol.SetActive(true);
		}
	}

	private void ScrollInventoryTo(string itemKey)
	{
		UIInventoryBarController bar = InventoryPanelTouchManager.Instance.controller;
		if (bar != null && bar.FilteredItems != null)
		{
			bar.ScrollToItem(itemKey);
		}
	}

	/// <summary>
	/// The first item of the category as the inventory bar orders them, else as the inventory
	/// lists them; only items the player holds count.
	/// </summary>
	private string FindInventoryItemKey(ItemCategory category)
	{
		UIInventoryBarController bar = InventoryPanelTouchManager.Instance.controller;
		if (bar != null && bar.FilteredItems != null)
		{
			foreach (UserItem item in bar.FilteredItems)
			{
				if (item.defn != null && item.defn.category == category && item.Count > 0)
				{
					return item.ItemKey;
				}
			}
		}

		List<UserItem> items = ItemManager.FilterUserItemsByCategory(ItemManager.Instance.UserItemsToList(), category);
		foreach (UserItem item in items)
		{
			if (item.Count > 0)
			{
				return item.ItemKey;
			}
		}
		return null;
	}
}
