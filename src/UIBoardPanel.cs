/*
 * Base class for a board panel that lays quest widgets into a fixed set of slot transforms. Show
 * builds the slot map, asks the subclass for as many quests as there are slots, and shows the
 * no-missions object. Results go to ProcessQuests, which fills free slots with widgets and then
 * places them one after another. Pressing a widget opens a detail panel whose claim starts the
 * quest when a side quest slot is free. Hide resets the fill counter and unlocks the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuestSystem;

public abstract class UIBoardPanel : UIGamePanel
{
	public UIBoardDetailPanel missionDetailPrefab;

	public UIBoardWidget boardWidgetPrefab;

	public Transform widgetContainer;

	public GameObject noMissionsObject;
	
	public List<Transform> widgetSlotTransforms;

	protected int widgetsInitialized;

	protected List<Quest> processedQuests = new List<Quest> ();

	/// <summary>
	/// Pairs each slot transform with the widget in it, or with null while the slot is empty, in
	/// the order of widgetSlotTransforms.
	/// </summary>
	protected List<KeyValuePair<Transform, UIBoardWidget>> widgetMapper;

	protected abstract void GetQuests (int count, List<Quest> ignoreQuests = null);

	#region Process Quests

	protected void ProcessQuests (SideQuestResponse response)
	{
		// The this != null test uses Unity's overloaded equality, so a reply that arrives after
		// the panel is destroyed is ignored. An empty reply leaves the no-missions object visible.
		if (this != null && response.quests.Count > 0)
		{
			noMissionsObject.SetActive (false);
			FillAllSwatchesWithMissionWidgets (response.quests);
			StartCoroutine(PlaceMissionWidgetsOnBoard());
		}
	}

	#endregion

	#region Utility Methods

	protected void InitialiseWidgetMapper ()
	{
		widgetMapper = new List<KeyValuePair<Transform, UIBoardWidget>> ();

		foreach (var widgetTransform in widgetSlotTransforms)
		{
			widgetMapper.Add (new KeyValuePair<Transform, UIBoardWidget> (widgetTransform, null));
		}
	}

	protected void OnWidgetPress (UIBoardWidget pressedWidget)
	{
		DisplayDetailPanel (pressedWidget);
	}

	#endregion

	#region Create Mission Widgets

	protected void FillAllSwatchesWithMissionWidgets (List<Quest> quests)
	{
		var startIndex = widgetsInitialized;
		var initialisedCache = widgetsInitialized;

		// Filling resumes at widgetsInitialized and stops at the last slot. With 5 slots, 3
		// already filled and 4 quests, slots 3 and 4 get quests 0 and 1, and the other quests are
		// not shown.
		for (var i = initialisedCache; i < (startIndex + quests.Count) && i < widgetMapper.Count; i++)
		{
			var widgetPair = new KeyValuePair<Transform, UIBoardWidget> (widgetMapper [i].Key, CreateNewMissionWidget (widgetMapper [i].Key));
			widgetPair.Value.Initialise (quests [i - startIndex], OnWidgetPress);
			widgetMapper [i] = widgetPair;

			widgetsInitialized++;
		}
	}

	protected UIBoardWidget CreateNewMissionWidget (Transform parent)
	{
		var widget = NGUITools.AddChild (parent.gameObject, boardWidgetPrefab.gameObject).GetComponent<UIBoardWidget>();

		return widget;
	}

	#endregion
	
	#region Place Mission Widgets

	protected bool MissionWidgetsReady
	{
		get
		{
			foreach (var pair in widgetMapper)
			{
				// Empty slots are skipped, so a board with no widgets counts as ready.
				if (pair.Value != null && !pair.Value.Ready)
				{
					return false;
				}
			}
			return true;
		}
	}

	protected IEnumerator PlaceMissionWidgetsOnBoard ()
	{
		// Waiting one frame lets the new widgets set up before the first is placed. Each later
		// widget follows 0.05 seconds after the one before it.
		var delay = new WaitForEndOfFrame ();
		yield return delay;
		
		for (var i = 0; i < widgetMapper.Count; i++)
		{
			if (widgetMapper [i].Value == null)
				continue;

			widgetMapper [i].Value.Place ();
			yield return new WaitForSeconds(0.05f);
		}
	}
	
	#endregion

	#region Remove Mission Widgets

	protected void RemoveAllWidgetsFromBoard ()
	{
		for (var i = 0; i < widgetMapper.Count; i++)
		{
			var pair = widgetMapper [i];
			var widget = pair.Value;

			if (widget != null)
			{
				pair = new KeyValuePair<Transform, UIBoardWidget> (pair.Key, null);
				widget.Remove ();
			}
		}
	}

	protected void ReplaceMissingWidgets ()
	{
		return;
	}

	#endregion

	#region Widget Detail Presentation

	protected void DisplayDetailPanel (UIBoardWidget widget)
	{
		CreateNewMissionDetailPanel (widgetContainer).Initialise (widget, OnDetailPanelClaim, !QuestManager.Instance.IsSideQuestSlotAvailable);
	}

	protected void OnDetailPanelClaim (UIBoardWidget correspondingWidget)
	{
		if (QuestManager.Instance.IsSideQuestSlotAvailable)
		{
			QuestManager.Instance.StartQuestAsync (correspondingWidget.Quest.QuestKey, delegate(bool success)
			{
				// The widget is destroyed whatever success value the callback receives.
				NGUITools.Destroy (correspondingWidget.gameObject);
			}, false);
		}
	}

	protected UIBoardDetailPanel CreateNewMissionDetailPanel (Transform parent)
	{
		var panel = NGUITools.AddChild (parent.gameObject, missionDetailPrefab.gameObject).GetComponent<UIBoardDetailPanel>();
		return panel;
	}
	#endregion

	#region Life Cycle

	public override void Show ()
	{
		base.Show ();
		ExplorableRoomLogic.instance.SetPlayerLock (true);
		InitialiseWidgetMapper ();

		GetQuests (widgetMapper.Count);
		noMissionsObject.SetActive (true);

		processedQuests.Clear ();
	}

	public override void Hide ()
	{
		widgetsInitialized = 0;
		processedQuests.Clear ();

		QuestEvent evt = new QuestEvent ("JobBoardClose", null);
		QuestManager.Instance.ProcessEvent (evt);

		ExplorableRoomLogic.instance.SetPlayerLock (false);
		UIGamePanelManager.Instance.TheHUD.Mode = HUDMode.Explorable;

		base.Hide ();
	}
	#endregion
}
