/*
 * Drives which HUD widgets are visible for the current HUD mode. Awake fills two maps keyed by
 * HUDElement: one to the widget component and one to an enabled flag. Show refreshes the flags,
 * and Show or the Mode setter then runs a per-mode method that calls ShowElement or HideElement
 * for each widget; ShowElement shows an element only when its flag is set. Mechanic-unlock events
 * set flags and show the matching widget at once. In Explorable mode, each frame scans the main
 * quest and then the active side quests for pending status changes.
 */
using QuestSystem;
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIHUDPanel : UIGamePanel
{
    public GameObject InventoryBar;
    public GameObject Communicator;
    public GameObject EmoteButtons;
    public GameObject Aether;
    public GameObject Cogs;
    public GameObject FeedbackIcon;
    public GameObject MenuButton;
    public GameObject MapButton;
    public GameObject CraftingButton;
    public GameObject WardrobeButton;
    public GameObject SettingsButton;
    public GameObject Acadamy;

    /// <summary>
    /// Set only by Show and Hide; it reflects the panel's own calls, not whether any widget is
    /// actually visible.
    /// </summary>
    public bool IsShowing { get; private set; }

    #region UIElements
    public UICommunicator UICommunicator;
    public UIInventoryBarController UIInventory;
    public UIAetherMeter UIAetherMeter;
    public UIRPBar UIRPBar;
    public UIHUDElement UIMenuButton;
    public UIHUDElement UIFeedbackButton;
    public LevelTransitionController UILevelTransitionController;
    public UIHUDElement UILevelTransition;
    public UIHUDElement UIAcadamyButton;
    public UIHUDElement UIMapButton;
    public UIHUDElement UIWardrobeButton;
    public UIHUDElement UICraftingButton;
    public UIHUDElement UISettingsButton;
    public UIHUDElement UIEmoteButton;
    public UIHUDElement UIChatButton;
    public TutorialManager UITutorial;

    private HUDMode _Mode;

    public HUDMode Mode
    {
        get { return _Mode; }
        set
        {
            // Assigning Mode re-applies the layout immediately, even when the value is unchanged
            // or the panel is hidden.
            _Mode = value;
            UpdateModeElements();
        }
    }
    public UILabel FeedbackLabel;

    public UIQuestHUDPopup UIQuestIcons;
    /// <summary>
    /// Filled once in Awake with the component references present at that moment, so reassigning
    /// the public fields later does not change what ShowElement or HideElement act on.
    /// </summary>
    private Dictionary<HUDElement, UIHUDElement> elements;
    /// <summary>
    /// Holds a flag for every HUDElement value, None included, and all start false until
    /// UpdateEnabled or an unlock sets them.
    /// </summary>
    private Dictionary<HUDElement, bool> elementsEnabled;
    #endregion
    public GameObject NameTagsParent;

    void Awake()
    {
        GameCore.Instance.MechanicUnlockedEvent.Subscribe(OnMechanicUnlocked);
        // Must run before any ShowElement, HideElement or IsElemEnabled call, since those index
        // the dictionaries directly.
        InitDict();
    }

    private void OnDestroy()
    {
        // Instance is read only while IsCreated reports the core exists.
        if (GameCore.IsCreated)
        {
            GameCore.Instance.MechanicUnlockedEvent.Unsubscribe(OnMechanicUnlocked);
        }
    }

    private void InitDict()
    {
        elements = new Dictionary<HUDElement, UIHUDElement>();
        // Dictionary.Add throws on a repeated key, so each HUDElement is added once; None is never
        // added, so indexing elements with None throws KeyNotFoundException.
        elements.Add(HUDElement.Communicator, UICommunicator);
        elements.Add(HUDElement.MenuButton, UIMenuButton);
        elements.Add(HUDElement.InventoryBar, UIInventory);
        elements.Add(HUDElement.Aether, UIAetherMeter);
        elements.Add(HUDElement.RP, UIRPBar);
        elements.Add(HUDElement.LevelTransitionCount, UILevelTransition);
        elements.Add(HUDElement.QuestIcons, UIQuestIcons);
        elements.Add(HUDElement.Acadamy, UIAcadamyButton);
        elements.Add(HUDElement.Crafting, UICraftingButton);
        elements.Add(HUDElement.Wardrobe, UIWardrobeButton);
        elements.Add(HUDElement.Map, UIMapButton);
        elements.Add(HUDElement.Settings, UISettingsButton);
        // MenuItems and FeedbackButton share UIFeedbackButton, so whichever of the two is shown or
        // hidden last decides that button's state.
        elements.Add(HUDElement.MenuItems, UIFeedbackButton);
        elements.Add(HUDElement.FeedbackButton, UIFeedbackButton);
        elements.Add(HUDElement.EmoteButton, UIEmoteButton);
        elements.Add(HUDElement.ChatButton, UIChatButton);

        elementsEnabled = new Dictionary<HUDElement, bool>();
        foreach (HUDElement element in Enum.GetValues(typeof(HUDElement)))
        {
            elementsEnabled.Add(element, false);
        }
    }

    /// <summary>
    /// CodeRedemption maps to the Settings element, and any unlisted mechanic yields None, which
    /// OnMechanicUnlocked ignores.
    /// </summary>
    private static HUDElement MechanicToElement(GameMechanic gameMechanic)
    {
        switch (gameMechanic)
        {
            case GameMechanic.Aether:
                return HUDElement.Aether;
            case GameMechanic.Telegraph:
                return HUDElement.Communicator;
            case GameMechanic.Academy:
                return HUDElement.Acadamy;
            case GameMechanic.Map:
                return HUDElement.Map;
            case GameMechanic.Wardrobe:
                return HUDElement.Wardrobe;
            case GameMechanic.Crafting:
                return HUDElement.Crafting;
            case GameMechanic.CodeRedemption:
                return HUDElement.Settings;
            case GameMechanic.RP:
                return HUDElement.RP;
            default:
                return HUDElement.None;
        }
    }

    private void OnMechanicUnlocked(GameMechanic gm)
    {
        HUDElement element = MechanicToElement(gm);
        if (element == HUDElement.None)
        {
            return;
        }
        // The flag is set even for Acadamy, Settings, Wardrobe and RP, but ShowElement returns
        // early for those four, so only their flag changes. Example: unlocking Map sets its flag
        // and shows the map button immediately, whatever the current Mode.
        elementsEnabled[element] = true;
        ShowElement(element);
    }

    /// <summary>
    /// Recomputed on every Show. Settings is not set here; its flag changes only through
    /// OnMechanicUnlocked.
    /// </summary>
    private void UpdateEnabled()
    {
        elementsEnabled[HUDElement.InventoryBar] = true;
        elementsEnabled[HUDElement.EmoteButton] = true;
        elementsEnabled[HUDElement.ChatButton] = true;
        elementsEnabled[HUDElement.Wardrobe] = true;
        elementsEnabled[HUDElement.FeedbackButton] = GameCore.Instance.IsVerified();
        elementsEnabled[HUDElement.MenuButton] = true;
        elementsEnabled[HUDElement.MenuItems] = true;
        elementsEnabled[HUDElement.QuestIcons] = GameCore.Instance.IsMechanicEnabled(GameMechanic.Telegraph) &&
                QuestManager.Instance.HasActiveQuests;
        elementsEnabled[HUDElement.Aether] = GameCore.Instance.IsMechanicEnabled(GameMechanic.Aether);
        elementsEnabled[HUDElement.RP] = GameCore.Instance.IsMechanicEnabled(GameMechanic.RP);
        elementsEnabled[HUDElement.Communicator] = GameCore.Instance.IsMechanicEnabled(GameMechanic.Telegraph);
        elementsEnabled[HUDElement.Acadamy] = GameCore.Instance.IsMechanicEnabled(GameMechanic.Academy);
        elementsEnabled[HUDElement.Crafting] = GameCore.Instance.IsMechanicEnabled(GameMechanic.Crafting);
        elementsEnabled[HUDElement.Map] = GameCore.Instance.IsMechanicEnabled(GameMechanic.Map);
    }

    /// <summary>
    /// A null or empty text hides the label, and any other text activates it and replaces its
    /// contents; nothing happens when no label is assigned.
    /// </summary>
    public void ShowFeedback(string text)
    {
        if (FeedbackLabel == null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(text))
        {
            if (!FeedbackLabel.gameObject.activeSelf)
            {
                FeedbackLabel.gameObject.SetActive(true);
            }
            FeedbackLabel.text = text;
        }
        else
        {
            FeedbackLabel.gameObject.SetActive(false);
        }
    }

    public override void Show()
    {
        IsShowing = true;
        NameTagsParent.SetActive(true);
        // UpdateEnabled runs first so the per-mode methods reached through UpdateModeElements read
        // current flags.
        UpdateEnabled();
        UpdateModeElements();
    }

    public override void Hide()
    {
        IsShowing = false;
        NameTagsParent.SetActive(false);
        // Hides the core widgets without touching their flags. FeedbackButton is hidden through
        // MenuItems because both map to the same component, and the four buttons HideElement skips
        // keep their state.
        HideElement(HUDElement.InventoryBar);

        HideElement(HUDElement.Aether);
        HideElement(HUDElement.RP);
        HideElement(HUDElement.Communicator);
        HideElement(HUDElement.QuestIcons);
        HideElement(HUDElement.MenuItems);
        HideElement(HUDElement.EmoteButton);
        HideElement(HUDElement.MenuButton);
        HideElement(HUDElement.ChatButton);
    }

    /// <summary>
    /// Bypasses both the enabled flag and the four-element exclusion; the entry must exist and be
    /// assigned.
    /// </summary>
    public void DebugShowElement(HUDElement elem)
    {
        elements[elem].Show();
    }
    public void ShowElement(HUDElement elem)
    {
        // Acadamy, Settings, Wardrobe and RP are never shown or hidden through here. For the rest,
        // a missing component is skipped and a false flag turns the request into Hide, so calling
        // ShowElement also enforces the flag.
        if (elem == HUDElement.Acadamy || elem == HUDElement.Settings || elem == HUDElement.Wardrobe || elem == HUDElement.RP)
        {
            return;
        }

        if (elements[elem] != null)
        {
            if (elementsEnabled[elem])
            {
                elements[elem].Show();
            }
            else
            {
                elements[elem].Hide();
            }
        }
    }

    public void HideElement(HUDElement elem)
    {
        if (elem == HUDElement.Acadamy || elem == HUDElement.Settings || elem == HUDElement.Wardrobe || elem == HUDElement.RP)
        {
            return;
        }

        // Unlike ShowElement there is no null check here, so the mapped component must be
        // assigned.
        elements[elem].Hide();
    }

    public void ToggleElement(HUDElement elem, bool skipAnim = false)
    {
        if (elem == HUDElement.None) { return; }
        if (elements[elem] != null)
        {
            // A disabled element always takes the hide branch, and Hide does nothing if the
            // element is not showing. There is no four-element exclusion here, so Acadamy,
            // Settings, Wardrobe and RP can be toggled.
            if (elements[elem].isShowing || !elementsEnabled[elem])
            {
                if (skipAnim)
                {
                    elements[elem].HideSkipAnim();
                }
                else
                {
                    elements[elem].Hide();
                }
            }
            else
            {
                if (skipAnim)
                {
                    elements[elem].ShowSkipAnim();
                }
                else
                {
                    elements[elem].Show();
                }
            }
        }
    }

    public void StopElement(HUDElement elem)
    {
        // Requires a mapped component with an assigned animation.
        elements[elem].animation.Stop();
    }

    public void UpdateModeElements()
    {
        Debug.Log("Updating Mode Elements - " + _Mode);
        // Modes not listed here change no widgets, but they still refresh the inventory and update
        // the tutorial below.
        if (_Mode == HUDMode.Explorable)
        {
            ShowExplorableElements();
        }
        else if (_Mode == HUDMode.Battle)
        {
            ShowBattleElements();
        }
        else if (_Mode == HUDMode.Crafting)
        {
            ShowCraftingElements();
        }
        else if (_Mode == HUDMode.EvleNex)
        {
            ShowEvleNexElements();
        }
        else if (_Mode == HUDMode.Customization)
        {
            ShowCustomizationElements();
        }
        else if (_Mode == HUDMode.MissionBoard)
        {
            ShowMissionBoardElements();
        }
        else if (_Mode == HUDMode.Map)
        {
            ShowMapElements();
        }
        else if (_Mode == HUDMode.Hidden)
        {
            HideAllElements();
        }
        else if (_Mode == HUDMode.QuestViewer)
        {
            ShowQuestViewerElements();
        }

        //Refresh the weapons after any individual changes
        UIInventory.RefreshItems();

        //Check if the tutorial should be shown or hidden
        UITutorial.UpdateMode(_Mode);
    }

    public void ShowExplorableElements()
    {
        ShowElement(HUDElement.EmoteButton);
        ShowElement(HUDElement.Aether);
        ShowElement(HUDElement.RP);
        ShowElement(HUDElement.Communicator);

        ShowElement(HUDElement.MenuButton);
        ShowElement(HUDElement.InventoryBar);
        ShowElement(HUDElement.QuestIcons);
        ShowElement(HUDElement.MenuItems);
        // Comes after MenuItems on the shared button. For an unverified player, MenuItems (always
        // enabled) shows it, and then FeedbackButton's false flag hides it again.
        ShowElement(HUDElement.FeedbackButton);
        ShowElement(HUDElement.Acadamy);
        ShowElement(HUDElement.Crafting);
        ShowElement(HUDElement.Map);
        ShowElement(HUDElement.Settings);
        ShowElement(HUDElement.Wardrobe);
        ShowElement(HUDElement.ChatButton);

        UIInventory.SetFilters(new List<Item.ItemCategory> { Item.ItemCategory.Useable, Item.ItemCategory.Weapon, Item.ItemCategory.Functional });
        // When reached through UpdateModeElements, RefreshItems runs a second time there.
        UIInventory.RefreshItems();
        NameTagsParent.SetActive(true);
    }

    public void ShowCraftingElements()
    {
        HideElement(HUDElement.EmoteButton);
        HideElement(HUDElement.ChatButton);
        HideElement(HUDElement.Aether);
        ShowElement(HUDElement.RP);
        // The Communicator shown here is hidden again two calls later, and the RP, Settings and
        // Wardrobe calls return early, so the net effect is Communicator hidden and the other
        // three unchanged.
        ShowElement(HUDElement.Communicator);
        ShowElement(HUDElement.Settings);
        ShowElement(HUDElement.Wardrobe);
        HideElement(HUDElement.Communicator);
        HideElement(HUDElement.MenuItems);

        HideElement(HUDElement.MenuButton);
        HideElement(HUDElement.FeedbackButton);
        HideElement(HUDElement.QuestIcons);
        HideElement(HUDElement.MenuItems);

        // InventoryBar is not touched, so it keeps its state from the previous mode.
        UIInventory.SetFilters(new List<Item.ItemCategory> { Item.ItemCategory.Useable, Item.ItemCategory.Weapon, Item.ItemCategory.Functional});
        NameTagsParent.SetActive(false);
    }

    public void ShowQuestViewerElements()
    {
        // Leaves RP, Communicator and the name tags unchanged.
        HideElement(HUDElement.EmoteButton);
        HideElement(HUDElement.ChatButton);
        HideElement(HUDElement.Aether);
        HideElement(HUDElement.InventoryBar);
        HideElement(HUDElement.MenuButton);
        HideElement(HUDElement.FeedbackButton);
        HideElement(HUDElement.QuestIcons);
        HideElement(HUDElement.MenuItems);

        UIInventory.SetFilters(new List<Item.ItemCategory>());
    }

    private void ShowCustomizationElements()
    {
        // Makes the same widget calls as the crafting layout; only the filter list differs.
        HideElement(HUDElement.EmoteButton);
        HideElement(HUDElement.ChatButton);
        HideElement(HUDElement.Aether);
        ShowElement(HUDElement.RP);
        ShowElement(HUDElement.Communicator);
        ShowElement(HUDElement.Settings);
        ShowElement(HUDElement.Wardrobe);
        HideElement(HUDElement.Communicator);
        HideElement(HUDElement.MenuItems);

        HideElement(HUDElement.MenuButton);
        HideElement(HUDElement.FeedbackButton);
        HideElement(HUDElement.QuestIcons);
        HideElement(HUDElement.MenuItems);

        UIInventory.SetFilters(new List<Item.ItemCategory> { Item.ItemCategory.Clothes, Item.ItemCategory.DyePack});
        NameTagsParent.SetActive(false);
    }

    private void ShowMapElements()
    {
        HideElement(HUDElement.EmoteButton);
        HideElement(HUDElement.ChatButton);
        HideElement(HUDElement.Aether);
        HideElement(HUDElement.RP);
        HideElement(HUDElement.Communicator);
        HideElement(HUDElement.InventoryBar);
        HideElement(HUDElement.MenuButton);
        // MenuItems is not listed, but hiding FeedbackButton hides the same shared component.
        HideElement(HUDElement.FeedbackButton);
        HideElement(HUDElement.QuestIcons);

        UIInventory.SetFilters(new List<Item.ItemCategory>());
        NameTagsParent.SetActive(false);
    }

    public void ShowEvleNexElements()
    {
        HideElement(HUDElement.EmoteButton);
        HideElement(HUDElement.ChatButton);
        HideElement(HUDElement.Aether);
        HideElement(HUDElement.RP);
        HideElement(HUDElement.Communicator);
        HideElement(HUDElement.MenuButton);
        HideElement(HUDElement.FeedbackButton);
        HideElement(HUDElement.QuestIcons);
        HideElement(HUDElement.MenuItems);
        // These three calls return early in HideElement. InventoryBar is not touched, and only its
        // filter changes.
        HideElement(HUDElement.Acadamy);
        HideElement(HUDElement.Settings);
        HideElement(HUDElement.Wardrobe);

        UIInventory.SetFilters(new List<Item.ItemCategory> { Item.ItemCategory.LearningKey});
        NameTagsParent.SetActive(false);
    }

    public void ShowBattleElements()
    {
        ShowFeedback(null);
        // Aether appears only if its flag is set; InventoryBar and ChatButton are not touched.
        ShowElement(HUDElement.Aether);
        HideElement(HUDElement.RP);
        HideElement(HUDElement.Communicator);
        HideElement(HUDElement.QuestIcons);
        HideElement(HUDElement.MenuItems);
        HideElement(HUDElement.MenuButton);
        HideElement(HUDElement.FeedbackButton);
        HideElement(HUDElement.Acadamy);
        HideElement(HUDElement.Settings);
        HideElement(HUDElement.Wardrobe);
        HideElement(HUDElement.EmoteButton);

        UIInventory.SetFilters(new List<Item.ItemCategory> { Item.ItemCategory.Weapon, Item.ItemCategory.Useable });
        NameTagsParent.SetActive(false);
    }

    private void ShowMissionBoardElements()
    {
        // Makes the same calls as HideAllElements and sets no inventory filter, so the previous
        // mode's filter stays.
        ShowFeedback(null);
        HideElement(HUDElement.Aether);
        HideElement(HUDElement.ChatButton);
        HideElement(HUDElement.RP);
        HideElement(HUDElement.Communicator);
        HideElement(HUDElement.Settings);
        HideElement(HUDElement.Wardrobe);
        HideElement(HUDElement.InventoryBar);
        HideElement(HUDElement.Communicator);
        HideElement(HUDElement.MenuItems);

        HideElement(HUDElement.MenuButton);
        HideElement(HUDElement.FeedbackButton);
        HideElement(HUDElement.QuestIcons);
        HideElement(HUDElement.MenuItems);
        HideElement(HUDElement.EmoteButton);
        NameTagsParent.SetActive(false);
    }

    private void HideAllElements()
    {
        ShowFeedback(null);
        HideElement(HUDElement.Aether);
        HideElement(HUDElement.ChatButton);
        HideElement(HUDElement.RP);
        HideElement(HUDElement.Communicator);
        HideElement(HUDElement.Settings);
        HideElement(HUDElement.Wardrobe);
        HideElement(HUDElement.InventoryBar);
        HideElement(HUDElement.Communicator);
        HideElement(HUDElement.MenuItems);

        HideElement(HUDElement.MenuButton);
        HideElement(HUDElement.FeedbackButton);
        HideElement(HUDElement.QuestIcons);
        HideElement(HUDElement.MenuItems);
        HideElement(HUDElement.EmoteButton);
        NameTagsParent.SetActive(false);
    }

    public bool DebugShow;
    public bool DebugHide;
    public HUDElement DebugElem;
    void Update()
    {
        // These are one-shot hooks set from the inspector, and both flags are cleared every frame
        // after acting.
        if (DebugShow)
        {
            ShowElement(DebugElem);
        }
        if (DebugHide)
        {
            HideElement(DebugElem);
        }
        DebugShow = false;
        DebugHide = false;

        // Quest updates are polled every frame, but only in Explorable mode.
        if (_Mode == HUDMode.Explorable)
        {
            CheckShowQuestUpdate();
        }
    }

    public bool IsCommunicatorEnabled()
    {
        // A missing key counts as disabled.
        if (!elementsEnabled.ContainsKey(HUDElement.Communicator))
        {
            return (false);
        }

        if (!elementsEnabled[HUDElement.Communicator])
        {
            return (false);
        }

        return (true);
    }

    private void CheckShowQuestUpdate()
    {
        // Does nothing while a modal is open or the communicator is disabled. Otherwise it checks
        // the main quest first and then each active side quest, stopping at the first check that
        // returns true.
        if (UIGamePanelManager.Instance.IsModalShowing())
        {
            return;
        }

        if (!IsCommunicatorEnabled())
        {
            return;
        }

        if (CheckShowQuestUpdate(QuestManager.Instance.MainQuest))
        {
            return;
        }

        IEnumerable<Quest> sidequests = QuestManager.Instance.FindActiveSidequests();
        foreach (Quest sidequest in sidequests)
        {
            if (CheckShowQuestUpdate(sidequest))
            {
                return;
            }
        }
    }

    /// <summary>
    /// Returns true when the scan should stop for this frame. Example: a side quest in NewQuest
    /// rings the communicator, clears its status and returns false, so the next side quest is still
    /// checked in the same pass.
    /// </summary>
    private bool CheckShowQuestUpdate(Quest quest)
    {
        if (quest == null)
        {
            return false;
        }

        switch (quest.ToShowStatus)
        {
            case Quest.UpdateStatus.NewQuest:
                UICommunicator.Ring(quest, true);
                UIQuestIcons.PopulateSideQuests();
                quest.ToShowStatus = Quest.UpdateStatus.None;
                QuestManager.Instance.UpdateQuest(quest);
                return false;

            case Quest.UpdateStatus.NewTask:
                // If update quest has an initial dialogue then the player must've finished a cutscene
                if (quest.QuestType == QuestType.MAIN && quest.CurrentTask.initDialogue != null)
                {
                    UICommunicator.Ring(quest, true);
                }
                // This branch does not reset ToShowStatus, and returning false lets the scan
                // continue.
                UIQuestIcons.ShowUpdated(quest);
                return false;
            case Quest.UpdateStatus.Updated:
                // Also leaves the status unchanged here, but ends the scan for this frame.
                UIQuestIcons.ShowUpdated(quest);
                return true;

            case Quest.UpdateStatus.Completed:
                // The status is cleared before HandIn, so later frames see None and do not hand
                // the quest in again.
                quest.ToShowStatus = Quest.UpdateStatus.None;
                quest.HandIn(false);
                return true;
        }
        // Any other status, None included, changes nothing.
        return false;
    }

    public bool IsElemEnabled(HUDElement elem)
    {
        return elementsEnabled[elem];
    }
}
