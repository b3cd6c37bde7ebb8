/*
 * Provides one scene component whose public methods are debug and scripting commands, called
 * directly or by name from newline-separated command text. ExecuteCommands opens a RequestManager
 * user transaction and runs each line through ExecuteCommand. ExecuteCommand turns the text into a
 * call on this class and invokes it, then the coroutine waits for any UIBanterPanel those calls
 * returned before closing the transaction and calling the completion callback. The other methods
 * are thin wrappers over game singletons (items, quests, props, regions, panels, bundles,
 * permissions) or loops over FindObjectsOfType results that switch renderers, lights, props,
 * particles, cameras and shaders. The static instance is the only state the class keeps; Awake
 * sets it, or Instance creates it lazily.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;
using Item;
using QuestSystem;
using Requests;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Core;
using Sfs2X.Requests;
using Sfs2X.Entities.Variables;
using Bundles;
using DataObjectStore;
using ItemManager = Item.ItemManager;
using Transition;
using EvleNex;


/// <summary>
/// MonoBehaviour used as a singleton; both the Instance getter and Awake write the same static
/// field.
/// </summary>
public class CommandManager : MonoBehaviour
{
    /// <summary>
    /// Backing field for Instance. Awake overwrites it, so the CommandManager that awoke most
    /// recently is the one returned.
    /// </summary>
    static CommandManager _instance;
    public static CommandManager Instance
    {
        get
        {
            // On the first access with nothing cached, an existing component in the scene is
            // reused. Only when none exists is a new GameObject created and marked
            // DontDestroyOnLoad, so that it survives scene loads; a component found in the scene
            // is not marked.
            if (_instance == null)
            {
                _instance = (CommandManager)FindObjectOfType(typeof(CommandManager));
                if (_instance == null)
                {
                    var go = new GameObject("CommandManager");
                    _instance = go.AddComponent<CommandManager>();
                    DontDestroyOnLoad(go);
                }
            }
            return _instance;
        }
    }

    void Awake()
    {
        // The assignment is unconditional, so a CommandManager placed in a scene replaces any
        // instance that was cached or created earlier.
        _instance = this;
    }

    [DevConsoleIgnore]
    public void ExecuteCommands(string commands, Action onComplete = null)
    {
    	// The coroutine runs on this component, so it follows this GameObject's lifetime:
    	// deactivating or destroying the object stops the command run partway.
    	StartCoroutine(ExecuteCommandsCoroutine(commands, onComplete));
    }

	IEnumerator ExecuteCommandsCoroutine(string commands, Action onComplete)
	{
        Debug.Log("ExecuteCommandsCoroutine: " + commands);
		// Every command in the block runs between this Start and the End below, and both calls use
		// the name "CommandManagerActions". The transaction therefore covers the commands and the
		// time spent waiting for their banter panels.
		RequestManager.Instance.UserTransactionStack.Start(GameCore.Instance.SmartFox, "CommandManagerActions");
        SafeCoroutine c = this.StartSafeCoroutine(ExecuteCommandsSubCoroutine(commands));
        // Yielding on the inner coroutine makes this method resume only after every command has
        // run and every returned banter panel has been awaited.
        yield return c.coroutine;
		RequestManager.Instance.UserTransactionStack.End("CommandManagerActions");

		if (onComplete != null)
		{
			// The callback runs after the transaction has ended. Its exceptions are logged and not
			// rethrown, so a failing callback cannot escape this coroutine.
			try
			{
				onComplete();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}

    // For interpreting dialog command blocks/arrays
	IEnumerator ExecuteCommandsSubCoroutine(string commands)
	{
		// Each line of the block is one command. The loop that follows only logs the lines before
		// any of them runs.
		var commandList = commands.SplitStringByNewlines();
		foreach (var s in commandList)
		{
			Debug.Log("Commands recieved: " + s);
		}
		
		// Only non-null return values are kept; of these, only UIBanterPanel instances matter
		// further down.
		List<object> results = new List<object>(); // used to watch commands that create objects
		
		// All commands run one after another in the same frame before any waiting starts. With two
		// BeginDialog lines, both banters are begun first and then awaited in order.
		foreach (string command in commandList)
		{
			object r = ExecuteCommand(command);
			if (r != null) { results.Add(r); }
		}

        // Await all banter panels created by the commands
		for (int i = 0; i < results.Count; i++)
		{
            // Results that are not banter panels are skipped. Each panel is awaited in list order,
            // and the next panel is checked only after the current one compares equal to null.
            if (results[i] is UIBanterPanel)
			{
				UIBanterPanel banter = results[i] as UIBanterPanel;
				while (banter != null)
				{
					// Yields one frame per check, so the coroutine stays here until the reference
					// compares equal to null.
					yield return null; // wait for banter to end
				}
			}
		}
	}
	
    /// <summary>
    /// Turns one command line into a reflective call on this object and returns the call's result,
    /// or null when the line is invalid.
    /// </summary>
    private object ExecuteCommand(string commandStr)
    {
        object result = null;

        // Trim with a char array strips '#' from both ends: "##ResetRoom#" becomes "ResetRoom",
        // while a '#' inside the text is kept. ConvertStringToMethod then resolves the text
        // against CommandManager's methods.
        MethodDataObject test = commandStr.Trim(new char[] { '#' }).ConvertStringToMethod<CommandManager>();

        if (test.IsValid)
        {
            Log.TrackInfo("Command", "Executing \"" + test.Method.Name + "\" (str=" + commandStr + ")");
            // The method runs on this instance, and its return value is passed back so that the
            // caller can wait for banter panels.
            result = test.Execute(this);
        }
        else
        {
            // For an invalid line, every error reported by the parser is appended on its own line
            // and logged. The method returns null, so the block goes on with the next command.
            string debug = "\"" + commandStr + "\" Is invalid.";

            foreach (string s in test.Errors)
            {
                debug += System.Environment.NewLine + s;
            }

            Debug.LogError("Command: " + debug);
        }

        return result;
    }

    [DevConsoleIgnore]
    public UIBanterPanel BeginDialog(string npcPropKey, string dialogKey)
    {
        // Always requests a background dialog; BeginDialogType takes the foreground choice
        // explicitly.
        return BeginDialogType(npcPropKey, dialogKey, false);
    }

    [DevConsoleIgnore]
    public UIBanterPanel BeginDialogType(string npcPropKey, string dialogKey, bool foreground)
    {
        // Returns null in each failure case: no explorable room, no prop with that key, an empty
        // or null dialogKey, or a key with no dialogue. The panel it does return is what
        // ExecuteCommandsSubCoroutine waits on.
        Debug.Log("[BeginDialogType] " + npcPropKey + "  " + dialogKey + "  " + foreground);
        // The room type is checked on GameCore's current room object, but the prop lookup below
        // goes through the static ExplorableRoomLogic.instance.
        if (!(GameCore.Instance.CurrentRoomObject is ExplorableRoomLogic))
        {
            Debug.LogError("Cannot begin dialog when not in an Explorable room");
            return null;
        }
        Prop currentProp = ExplorableRoomLogic.instance.FindProp(npcPropKey);
        if (!currentProp)
        {
            Debug.LogError("Cannot find prop [" + npcPropKey + "]");
            return null;
        }
        // The prop is expected to carry an AIPlayer. Its SpeechPoint, or its own transform when
        // SpeechPoint is null, anchors the banter, and its avatar is passed along with the prop
        // key.
        AIPlayer avatar = currentProp.gameObject.GetComponent<AIPlayer>();
        ExeQ.ExecutionGraph dialog = null;
        // An empty key leaves dialog null and ends in the "not found" log, the same as an unknown
        // key.
        if (!string.IsNullOrEmpty(dialogKey))
        {
            dialog = QuestManager.Instance.GetDialogueByKey(dialogKey);
        }
        if (dialog != null)
        {
            return UIGamePanelManager.Instance.BeginBanter(dialog, avatar.SpeechPoint ?? avatar.transform, avatar.avatar, (foreground ? UIDialog.DialogType.Foreground : UIDialog.DialogType.Background), npcPropKey, null);
        }
        else
        {
            Debug.LogError("Dialog [" + dialogKey + "] not found");
        }
        return null;
    }

    // use negative values to remove an item
    [DevConsoleIgnore]
    public void GiveItem(string itemKey, int value)
    {
        // The value is passed through unchanged. RemoveItem reaches the same call with the sign
        // flipped, so RemoveItem(k, 3) equals GiveItem(k, -3).
        ItemManager.Instance.AddItem(itemKey, value);
    }

    [DevConsoleCraftingRelated]
    public void SetCraftingLevel(string itemKey, int value)
    {
        // The user item is dereferenced straight away, so the player must already own itemKey.
        UserItem item = ItemManager.Instance.GetUserItem(itemKey);
        XMLNode details = item.Details;

        // Writes the level as a decimal string attribute (value 5 gives actualLevel="5"). The
        // edited XML node is then sent through UpdateItem with 1 as the second argument.
        details.SetAttribute("actualLevel", value.ToString());
        ItemManager.Instance.UpdateItem(itemKey, 1, details);
    }

    [DevConsoleCraftingRelated]
    [DevConsoleQA]
    public void RemoveItem(string itemKey, int value)
    {
        // Negates value, so RemoveItem(k, -2) adds two.
        ItemManager.Instance.AddItem(itemKey, -value);
    }

    [DevConsoleNonEssential]
    public void ChangePropState(string propPath, string state)
    {
        // The string overload of UpdateProp sets a named state; ChangePropActive below uses the
        // bool overload.
        InteractionSystem.Manager.PropManager.Instance.UpdateProp(propPath, state);
    }

    [DevConsoleNonEssential]
    public void ChangePropActive(string propPath, bool isActive)
    {
        InteractionSystem.Manager.PropManager.Instance.UpdateProp(propPath, isActive);
    }

    [DevConsoleIgnore]
    public void ChangeRoom(string Location)
    {
        // Always spawns at "defaultSpawn". ResetRoom reuses this method to reload the current
        // room.
        ExplorableRoomTransitionData transitionData = GameCore.Instance.GetExplorableRoomTransitionData(Location, "defaultSpawn");
        TransitionManager.GoToExplorableRoom(transitionData);
    }

    public void UpdateQuestVar(string questKey, string varKey, string value)
    {
        // GetQuest's result is used directly, so questKey must name a known quest. The value is
        // always passed as a string.
        Quest quest = QuestManager.Instance.GetQuest(questKey);
        quest.UpdateVariable(varKey, value);
    }

    public void AddToConditionVar(string VarName, int Amount)
    {
        // Nothing changes directly here. A QuestEvent named "AddToConditionVar", keyed by VarName
        // and carrying Amount under "amount", is handed to the quest manager for its conditions to
        // handle.
        QuestEvent questEvent = new QuestEvent("AddToConditionVar", VarName);
        questEvent.parameters["amount"] = Amount;
        QuestManager.Instance.ProcessEvent(questEvent);
    }


    public void UpdateUserVar(string key, string value)
    {
        // The variable is always sent as STRING, so "5" is stored as text and not as a number.
        GameCore.Instance.SendUserVariableUpdate(key, value, VariableType.STRING);
    }


    #region MAP

    [DevConsoleIgnore]
    public void Map_SetEngineState(string regionKey, bool state)
    {
        // The four Map_ methods each forward a region key and a flag to one RegionController
        // setter.
        GameCore.Instance.RegionController.SetGreatEngineState(regionKey, state);
    }

    [DevConsoleIgnore]
    public void Map_SetExplorableState(string regionKey, bool state)
    {
        GameCore.Instance.RegionController.SetExplorableState(regionKey, state);
    }

    [DevConsoleIgnore]
    public void Map_SetAetherSwirlingState(string regionKey, bool state)
    {
        GameCore.Instance.RegionController.SetAetherSwirl(regionKey, state);
    }

    [DevConsoleIgnore]
    public void Map_KnownState(string regionKey, bool state)
    {
        GameCore.Instance.RegionController.SetKnownState(regionKey, state);
    }

    #endregion


    [DevConsoleArt]
    public void DumpTextures()
    {
        // Resources.FindObjectsOfTypeAll also returns loaded textures that are not part of the
        // scene, so the count covers everything in memory.
        Texture2D[] textures = (Texture2D[])Resources.FindObjectsOfTypeAll<Texture2D>();

        StringBuilder builder = new StringBuilder();
        builder.AppendFormat("Texture dump count = {0}\n", textures.Length);
        foreach (Texture2D texture in textures)
        {
            // The newline comes before the size, so a 512x256 texture named Sky is printed as "
            // Sky" with " (512x256)" on the following line.
            builder.AppendFormat("   {0}\n ({1}x{2})", texture.name, texture.width, texture.height);
        }
        Debug.Log(builder.ToString());
    }

    [DevConsoleNonEssential]
    public void DumpAllPropData()
    {
        InteractionSystem.Manager.PropManager.Instance.DumpAllPropData();
    }

    [DevConsoleQA]
    [DevConsoleRecording]
    public void AdvanceToNextQuest()
    {
        // With a main quest present, it is forced complete and handed in. Without one, the manager
        // is asked for the next main quest, and the callback logs the outcome at error level
        // whatever the success value.
        Quest currentQuest = QuestManager.Instance.MainQuest;

        if (currentQuest != null)
        {
            currentQuest.Debug_SetCompleted(true);
            currentQuest.HandIn(false);
            Debug.Log("Current quest tagged as completed");
        }
        else
        {
            QuestManager.Instance.GoToNextMainQuest((success) => Debug.LogError("Requested next main quest, success=" + success));
        }
    }

    [DevConsoleRecording]
    [DevConsoleQA]
    public void AdvanceToNextTask()
    {
        // Needs both a main quest and a current task. The move to the next task is asynchronous
        // with no callback, and UpdateQuest is called right after without waiting for it.
        Quest currentMainQuest = QuestManager.Instance.MainQuest;
        currentMainQuest.CurrentTask.SetCompleted(true);
        currentMainQuest.MoveToNextTaskAsync(null);
        QuestManager.Instance.UpdateQuest(currentMainQuest);

        Debug.Log("Console: Move to next task.");
    }

    [DevConsoleQA]
    public void QuicksaveSlot(string slot)
    {
        // No callback is passed, so the save result is not reported here.
        QuestManager.Instance.DEBUG_SaveUser(slot, null);
    }

    [DevConsoleQA]
    public void QuickloadSlot(string slot)
    {
        QuestManager.Instance.DEBUG_LoadUser(slot, (success) =>
        {
            // The callback ignores success and reconnects in every case, keeping the player in the
            // current room.
            GameCore.Instance.Reconnect(TransitionRoomMode.StayInCurrentRoom);
        });
    }

    [DevConsoleQA]
    public void QuicksaveSlotA()
    {
        // The slot wrappers use the fixed names "A" and "B".
        QuicksaveSlot("A");
    }

    [DevConsoleQA]
    public void QuickloadSlotA()
    {
        QuickloadSlot("A");
    }

    [DevConsoleQA]
    public void QuicksaveSlotB()
    {
        QuicksaveSlot("B");
    }

    [DevConsoleQA]
    public void QuickloadSlotB()
    {
        QuickloadSlot("B");
    }

    public void StartQuest(string QuestKey)
    {
        // One ITM_Telegraph is granted before the quest starts; GetCharacterSideQuest does the
        // same.
        GiveItem("ITM_Telegraph", 1);
        QuestManager.Instance.StartQuest(QuestKey, true);
    }

    [DevConsoleNonEssential]
    public void GetCharacterSideQuest()
    {
        GiveItem("ITM_Telegraph", 1);
        QuestManager.Instance.DEBUG_GetCharacterSideQuest();
    }

    /// <param name="i"> Sidequest to complete. Default is 0 (the first quest if multiple are available.)</param>
    [DevConsoleNonEssential]
    public void CompleteCertainSideQuest(int i = 0)
    {
        // Walks the active sidequests with a counter and acts only on the one at zero-based
        // position i. With three active sidequests, i = 1 completes the second. An index that is
        // negative or out of range completes nothing, but CheckQuestsAsync still runs.
        IEnumerable<Quest> cur = QuestManager.Instance.FindActiveSidequests();

        int k = 0;
        foreach (Quest q in cur)
        {
            if (k == i)
            {
                foreach (QuestCondition c in q.conditions)
                {
                    // Forcing every condition to met comes before HandIn and CheckQuestCompletion,
                    // so the quest counts as finished when it is handed in.
                    c.IsMet = true;
                }
                q.HandIn(false);
                q.CheckQuestCompletion();
            }
            k++;
        }

        QuestManager.Instance.CheckQuestsAsync(null);
    }

    public void CompleteAllSideQuests()
    {
        // Applies the same force-complete, hand-in and check sequence to every active sidequest,
        // then runs one CheckQuestsAsync at the end.
        IEnumerable<Quest> cur = QuestManager.Instance.FindActiveSidequests();

        foreach (Quest q in cur)
        {
            Debug.Log(q.name + " Being tagged as complete");
            foreach (QuestCondition c in q.conditions)
            {
                c.IsMet = true;
            }
            q.HandIn(false);
            q.CheckQuestCompletion();
        }

        QuestManager.Instance.CheckQuestsAsync(null);
    }

    [DevConsoleIgnore]
    public void ApplyRepel()
    {
        // Matches on the exact name "MobPrefab(Clone)", the name Unity gives an instance of a
        // prefab called MobPrefab. Each match must have a SphereCollider; RemoveRepel turns the
        // same colliders back on.
        foreach (GameObject gameObject in (GameObject[])FindObjectsOfType(typeof(GameObject)))
        {
            if (gameObject.name == "MobPrefab(Clone)")
            {
                SphereCollider sphereCollider = gameObject.GetComponent<SphereCollider>();
                sphereCollider.enabled = false;
            }
        }
    }

    [DevConsoleIgnore]
    public void RemoveRepel()
    {
        foreach (GameObject gameObject in (GameObject[])FindObjectsOfType(typeof(GameObject)))
        {
            if (gameObject.name == "MobPrefab(Clone)")
            {
                SphereCollider sphereCollider = gameObject.GetComponent<SphereCollider>();
                sphereCollider.enabled = true;
            }
        }
    }

    [DevConsoleCraftingRelated]
    public void GiveMeOneHundredOfEverything()
    {
        // Makes one AddItem call per item definition, whatever its category.
        List<ItemDefn> cur = ItemManager.Instance.ItemDefinitionsToList();
        foreach (ItemDefn definition in cur)
        {
            ItemManager.Instance.AddItem(definition.key, 100);
        }
    }

    [DevConsoleQA]
    [DevConsoleNonEssential]
    public void GiveMeDyes()
    {
        List<ItemDefn> cur = ItemManager.Instance.ItemDefinitionsToList();
        foreach (ItemDefn definition in cur)
        {
            // Only the DyePack category is granted, 200 of each.
            if (definition.category == ItemCategory.DyePack)
            {
                ItemManager.Instance.AddItem(definition.key, 200);
            }
        }
    }

    [DevConsoleQA]
    [DevConsoleNonEssential]
    public void GiveMeAllRecipes()
    {
        List<ItemDefn> cur = ItemManager.Instance.ItemDefinitionsToList();
        foreach (ItemDefn definition in cur)
        {
            // Only the Recipe category is granted, one of each.
            if (definition.category == ItemCategory.Recipe)
            {
                ItemManager.Instance.AddItem(definition.key, 1);
            }
        }
    }

    [DevConsoleCraftingRelated]
    [DevConsoleQA]
    public void GiveMeOneHundredBasicItems()
    {
        // Ten fixed item keys, 100 of each.
        ItemManager.Instance.AddItem("ITM_Cog", 100);
        ItemManager.Instance.AddItem("ITM_Spring", 100);
        ItemManager.Instance.AddItem("ITM_Pipe", 100);
        ItemManager.Instance.AddItem("ITM_SteamCan", 100);
        ItemManager.Instance.AddItem("ITM_Oil", 100);
        ItemManager.Instance.AddItem("ITM_WaterCan", 100);
        ItemManager.Instance.AddItem("ITM_Coral", 100);
        ItemManager.Instance.AddItem("ITM_TinCan", 100);
        ItemManager.Instance.AddItem("ITM_Solvent", 100);
        ItemManager.Instance.AddItem("ITM_Lens", 100);
    }

    [DevConsoleIgnore]
    public void TimeQuadSpeed()
    {
        // With timeScale 4, ten real seconds advance forty seconds of game time.
        Time.timeScale = 4.0f;
    }

    [DevConsoleIgnore]
    [DevConsoleRecording]
    public void TimeHalfSpeed()
    {
        // With timeScale 0.4, ten seconds of game time take twenty-five real seconds.
        Time.timeScale = 0.4f;
    }

    [DevConsoleRecording]
    [DevConsoleIgnore]
    public void TimeNormalize()
    {
        Time.timeScale = 1.0f;
    }

    [DevConsoleNonEssential]
    public void AnimateNpc(string propKey, string trigger)
    {
        // Does nothing silently if there is no explorable room, no prop with that key, or no
        // BasePlayer with an avatar. The trigger is played with false as the second argument.
        if (GameCore.Instance.CurrentRoomObject is ExplorableRoomLogic)
        {
            Prop p = ExplorableRoomLogic.instance.FindProp(propKey);
            if (p != null)
            {
                BasePlayer bP = p.GetComponent<BasePlayer>();
                if (bP != null && bP.avatar != null)
                {
                    bP.avatar.PlayAnimation(trigger, false);
                }
            }
        }
    }

    [DevConsoleNonEssential]
    public void LevelTransitionEnable()
    {
        foreach (GameObject gameObject in (GameObject[])FindObjectsOfType(typeof(GameObject)))
        {
            // GetComponent returns only the first RoomPortalTrigger on each object, so only that
            // one is switched. LevelTransitionDisable mirrors this method.
            RoomPortalTrigger whereTo = gameObject.GetComponent<RoomPortalTrigger>();
            if (whereTo != null)
            {
                whereTo.GetComponent<RoomPortalTrigger>().enabled = true;
            }
        }
    }

    [DevConsoleNonEssential]
    public void LevelTransitionDisable()
    {
        foreach (GameObject gameObject in (GameObject[])FindObjectsOfType(typeof(GameObject)))
        {
            RoomPortalTrigger whereTo = gameObject.GetComponent<RoomPortalTrigger>();
            if (whereTo != null)
            {
                whereTo.GetComponent<RoomPortalTrigger>().enabled = false;
            }
        }
    }

    /// <summary>
    /// Does nothing unless the current room is a BattleRoomLogic, in which case AutoWin is called
    /// on it.
    /// </summary>
    [DevConsoleQA]
    [DevConsoleNonEssential]
    public void WinBattle()
    {
        // Check if we are in a battle
        if (GameCore.Instance.CurrentRoomObject is Battle.BattleRoomLogic)
        {
            (GameCore.Instance.CurrentRoomObject as Battle.BattleRoomLogic).AutoWin();
        }

    }

    // Resets all prefs
    [DevConsoleQA]
    public void ResetPrefs()
    {
        // Save writes the emptied store to disk now rather than at application quit.
        PlayerPrefs.DeleteAll();
        PlayerPrefs.Save();
    }

    [DevConsoleNonEssential]
    public void StoreLoginInPlayerPrefs()
    {
        // Copies the current session's credentials into GameCore's static saved fields.
        GameCore.SavedUsername = GameCore.Instance.Username;
        GameCore.SavedPassword = GameCore.Instance.Password;
    }

    [DevConsoleCraftingRelated]
    [DevConsoleQA]
    public void SupplyAllClothes()
    {
        List<ItemDefn> cur = ItemManager.Instance.ItemDefinitionsToList();
        foreach (ItemDefn definition in cur)
        {
            // Grants one of each Clothes item; SupplyAllWeapons does the same for the Weapon
            // category.
            if (definition.category == ItemCategory.Clothes)
            {
                ItemManager.Instance.AddItem(definition.key, 1);
            }
        }
    }

    [DevConsoleQA]
    [DevConsoleCraftingRelated]
    public void SupplyAllWeapons()
    {
        List<ItemDefn> cur = ItemManager.Instance.ItemDefinitionsToList();
        foreach (ItemDefn definition in cur)
        {
            if (definition.category == ItemCategory.Weapon)
            {
                ItemManager.Instance.AddItem(definition.key, 1);
            }
        }
    }

    [DevConsoleRecording]
    [DevConsoleArt]
    public void SwitchToFreeCam()
    {
        // Each camera is handled on its own: if either one is missing, only the other is changed.
        // SwitchToPlayerCam reverses both steps.
        ExplorableRoomCamera explorableCamera = FindObjectOfType(typeof(ExplorableRoomCamera)) as ExplorableRoomCamera;        
        FlyThroughCamera flyThroughCamera = FindObjectOfType(typeof(FlyThroughCamera)) as FlyThroughCamera;
        if (explorableCamera != null)
        {
            explorableCamera.cam.enabled = false;
        }

        if (flyThroughCamera != null)
        {
            flyThroughCamera.TurnOn();
        }
    }

    [DevConsoleArt]
    [DevConsoleRecording]
    public void SwitchToPlayerCam()
    {
        ExplorableRoomCamera explorableCamera = FindObjectOfType(typeof(ExplorableRoomCamera)) as ExplorableRoomCamera;
        FlyThroughCamera flyThroughCamera = FindObjectOfType(typeof(FlyThroughCamera)) as FlyThroughCamera;
        if (explorableCamera != null)
        {
            explorableCamera.cam.enabled = true;
        }

        if (flyThroughCamera != null)
        {
            flyThroughCamera.TurnOff();
        }
    }

    [DevConsoleRecording]
    [DevConsoleArt]
    public void ToggleUI()
    {
        // isOn starts false and takes the UI camera's new state only when a UICamera exists, so
        // without one every name tag found is deactivated.
        bool isOn = false;

        UICamera cam = (UICamera)FindObjectOfType(typeof(UICamera));
        if (cam != null)
        {
            isOn = !cam.camera.enabled;
            cam.camera.enabled = isOn;
        }

        NameTag[] tags = (NameTag[])FindObjectsOfType(typeof(NameTag));
        foreach (NameTag t in tags)
        {
        	// Name tags follow the UI camera's new state, not their own previous state.
        	t.gameObject.SetActive(isOn);
        }
    }

    [DevConsoleRecording]
    public void ToggleDistanceFog()
    {
        // Flips fog for the active scene's render settings.
        RenderSettings.fog = !RenderSettings.fog;
    }

    [DevConsoleNonEssential]
    [DevConsoleRecording]
    public void ToggleAvatar()
    {
        LocalPlayer avatar = (LocalPlayer)FindObjectOfType(typeof(LocalPlayer));
        // Returns quietly when there is no LocalPlayer in the scene.
        if (!avatar)
        {
            return;
        }
        MeshRenderer[] renderers = avatar.GetComponentsInChildren<MeshRenderer>();
        for (int i = 0; i < renderers.Length; i++)
        {
            // Each renderer is inverted on its own, so renderers that were already off come back
            // on while the others go off.
            renderers[i].enabled = !renderers[i].enabled;
        }
        SkinnedMeshRenderer[] skinned = avatar.GetComponentsInChildren<SkinnedMeshRenderer>();
        for (int i = 0; i < skinned.Length; i++)
        {
            skinned[i].enabled = !skinned[i].enabled;
        }
    }

    [DevConsoleArt]
    public void TurnUIOn()
    {
        UICamera cam = (UICamera)FindObjectOfType(typeof(UICamera));
        if (cam != null)
        {
            // Only the UI camera is switched; unlike ToggleUI, name tags are left alone.
            cam.camera.enabled = true;
        }
    }

    [DevConsoleArt]
    public void TurnUIOff()
    {
        UICamera cam = (UICamera)FindObjectOfType(typeof(UICamera));
        if (cam != null)
        {
            cam.camera.enabled = false;
        }
    }

    [DevConsoleRecording]
    [DevConsoleNonEssential]
    public void ToggleCursor()
    {
        // Flips the cursor's visibility through the Screen property.
        Screen.showCursor = !Screen.showCursor;
    }

    public void ResetQuest()
    {
        Quest currentQuest = QuestManager.Instance.MainQuest;
        // MainQuest is dereferenced directly, so a main quest must exist.
        currentQuest.Debug_Reset();
        Debug.Log("Current quest reset");
    }

    [DevConsoleNonEssential]
    [DevConsoleQA]
    public void ResetRoom()
    {
        // Only in an explorable room. Prop state for the room's config key is reset first, and the
        // same room is then re-entered at its default spawn through ChangeRoom.
        if (GameCore.Instance.CurrentRoomObject is ExplorableRoomLogic)
        {
            ExplorableRoomLogic room = GameCore.Instance.CurrentRoomObject as ExplorableRoomLogic;
            InteractionSystem.Manager.PropManager.Instance.DebugResetRoom(room.RoomConfigKey);
            ChangeRoom(room.RoomConfigKey);
        }
    }

    [DevConsoleQA]
    public void ResetPlayerToPrologue()
    {
        // The prologue maps to EP00 and Episode 2 maps to EP02_A.
        ResetPlayerToAnEpisode(EpisodeCode.EP00);
    }

    [DevConsoleQA]
    [DevConsoleRecording]
    public void ResetPlayerToEpisode2()
    {
        ResetPlayerToAnEpisode(EpisodeCode.EP02_A);
    }

    [DevConsoleQA]
    public void ResetPlayerToAnEpisode(EpisodeCode ep)
    {
        // The reset result comes back in the callback. On success the pending user transactions
        // are discarded before reconnecting to the start room; on failure only the episode is
        // logged.
        GameCore.Instance.DEBUG_ResetUser(ep, (r) =>
        {
            if(r)
            {
                RequestManager.Instance.UserTransactionStack.Discard();
                GameCore.Instance.Reconnect(TransitionRoomMode.GoToStartRoom);
            }
            else
            {
                Debug.LogError("Player reset to " + ep + " failed");
            }

        });
    }

    [DevConsoleQA]
    public void ToggleUnityCache()
    {
        // Flips the BundleManager flag and logs its new value.
        BundleManager.Instance.UseUnityCache = !BundleManager.Instance.UseUnityCache;
        Debug.Log("[BUNDLE.CACHE] Using unity cache = " + BundleManager.Instance.UseUnityCache);
    }

    [DevConsoleNonEssential]
    public void UnlockNextRAActivity()
    {
        if (LearningMachineController.Instance != null)
        {
            // Runs only when the controller instance exists, and passes an empty string and a null
            // callback.
            LearningMachineController.Instance.UnlockNextActivity(string.Empty, null);
        }
    }

    [DevConsoleQA]
    [DevConsoleRecording]
    public void UnlockAllEpisodes()
    {
        // Sends the single permission code "LIFEPASS" through UnlockEpisode.
        UnlockEpisode("LIFEPASS");
    }

    [DevConsoleQA]
    public void UnlockEpisode(string permissionCode)
    {
        // The permission request is asynchronous, so the main-quest check below runs before its
        // result arrives. Quickstarter_UnlockEpisode does the permission step only.
        GivePermission(permissionCode);


        if (QuestManager.Instance.MainQuest == null)
        {
            QuestManager.Instance.GoToNextMainQuest(null);
        }
    }

    [DevConsoleNonEssential]
    public void ShowPanel(string panelTypeName, bool modal = false)
    {
        // Type.GetType resolves a plain name only for types in the calling assembly or mscorlib;
        // other types need an assembly-qualified name. An unresolved name yields null, and that
        // null is passed to Show.
        Type type = Type.GetType(panelTypeName);
        UIGamePanelManager.Instance.Show(type, modal);
    }

    [DevConsoleNonEssential]
    public void ShowPaywallPanel()
    {
        UIGamePanelManager.Instance.Show<UIEpisodePaywallPanel>(false);
    }

    public void Quickstarter_UnlockEpisode(string permissionCode)
    {
        GivePermission(permissionCode);
    }

    [DevConsoleNonEssential]
    public void DownloadContent_LoginScene()
    {
        // Needs a MainMenu in the scene; its result is used without a null check.
        MainMenu mainMenu = FindObjectOfType(typeof(MainMenu)) as MainMenu;
        mainMenu.Debug_DownloadContent();
    }

    [DevConsoleNonEssential]
    public void GivePermission(string permissionCode)
    {
        // A null or empty code is rejected with a log before any request is built.
        if (string.IsNullOrEmpty(permissionCode))
        {
            Debug.LogError("Failed to add permission: none specified");
            return;
        }

        // The callback only logs the outcome. The request is built for the single code, then
        // Initialize and Send are called, and the result arrives later through the callback.
        TAGiveUserPermissionER t = new TAGiveUserPermissionER(GameCore.Instance.SmartFox,
            success =>
            {
                if (success)
                {
                    Debug.Log("Successfully added permission: " + permissionCode);
                }
                else
                {
                    Debug.LogError("Failed to add permission: " + permissionCode);
                }
            });

        t.Initialize(new string[] { permissionCode });
        t.Send(null);
    }

    [DevConsoleArt]
    public void TurnOffSkinnedMeshRenderers()
    {
        // The logged count covers every renderer found, including any that were already off.
        // TurnOnSkinnedMeshRenderers mirrors this method.
        var all = FindObjectsOfType(typeof(SkinnedMeshRenderer));
        foreach (var x in all)
        {
            SkinnedMeshRenderer r = (SkinnedMeshRenderer)x;
            r.enabled = false;
        }

        Debug.Log(string.Format("{0} skinnedMeshRenderers turned off", all.Length));
    }

    [DevConsoleArt]
    public void TurnOnSkinnedMeshRenderers()
    {
        var all = FindObjectsOfType(typeof(SkinnedMeshRenderer));
        foreach (var x in all)
        {
            SkinnedMeshRenderer r = (SkinnedMeshRenderer)x;
            r.enabled = true;
        }

        Debug.Log(string.Format("{0} skinnedMeshRenderers turned on", all.Length));
    }

    [DevConsoleArt]
    public void TunrOffAllLights()
    {
        var all = FindObjectsOfType(typeof(Light));
        foreach (var x in all)
        {
            Light l = (Light)x;
            // Deactivates the whole GameObject holding each Light, not only the Light component,
            // so every other component on that object goes inactive too.
            l.gameObject.SetActive(false);
        }

        Debug.Log(string.Format("{0} lights turned off", all.Length));
    }

	[DevConsoleArt]
    public void TunrOnAllLights()
    {
        var all = FindObjectsOfType(typeof(Light));
        foreach (var x in all)
        {
            Light l = (Light)x;
            l.gameObject.SetActive(true);
        }

        Debug.Log(string.Format("{0} lights turned on", all.Length));
    }

	#region LightGroups

	[DevConsoleArt]
	public void TurnGroupAOff()
	{
		// Each of the eight group methods takes the first ToggleGroups in the scene without a null
		// check and passes one letter group and a flag to it.
		ToggleGroups group = (ToggleGroups)FindObjectOfType(typeof(ToggleGroups));
		group.ToggleGroupA(false);
	}

	[DevConsoleArt]
	public void TurnGroupAOn()
	{
		ToggleGroups group = (ToggleGroups)FindObjectOfType(typeof(ToggleGroups));
		group.ToggleGroupA(true);
	}

	[DevConsoleArt]
	public void TurnGroupBOff()
	{
		ToggleGroups group = (ToggleGroups)FindObjectOfType(typeof(ToggleGroups));
		group.ToggleGroupB(false);
	}

	[DevConsoleArt]
	public void TurnGroupBOn()
	{
		ToggleGroups group = (ToggleGroups)FindObjectOfType(typeof(ToggleGroups));
		group.ToggleGroupB(true);
	}

	[DevConsoleArt]
	public void TurnGroupCOff()
	{
		ToggleGroups group = (ToggleGroups)FindObjectOfType(typeof(ToggleGroups));
		group.ToggleGroupC(false);
	}

	[DevConsoleArt]
	public void TurnGroupCOn()
	{
		ToggleGroups group = (ToggleGroups)FindObjectOfType(typeof(ToggleGroups));
		group.ToggleGroupC(true);
	}

	[DevConsoleArt]
	public void TurnGroupDOff()
	{
		ToggleGroups group = (ToggleGroups)FindObjectOfType(typeof(ToggleGroups));
		group.ToggleGroupD(false);
	}

	[DevConsoleArt]
	public void TurnGroupDOn()
	{
		ToggleGroups group = (ToggleGroups)FindObjectOfType(typeof(ToggleGroups));
		group.ToggleGroupD(true);
	}

	#endregion

    [DevConsoleNonEssential]
    public void TurnOffAllProps()
    {
        var all = FindObjectsOfType(typeof(Prop));
        foreach (var x in all)
        {
            Prop p = (Prop)x;
            // Deactivates the GameObject of each Prop, not just the component; TurnOnAllProps
            // reactivates them in the same way.
            p.gameObject.SetActive(false);
        }
    }

    [DevConsoleNonEssential]
    public void TurnOnAllProps()
    {
        var all = FindObjectsOfType(typeof(Prop));
        foreach (var x in all)
        {
            Prop p = (Prop)x;
            p.gameObject.SetActive(true);
        }
    }

    [DevConsoleArt]
    public void TurnOffAllParticles()
    {
        var all = FindObjectsOfType(typeof(ParticleSystem));
        foreach (var x in all)
        {
            ParticleSystem p = (ParticleSystem)x;
            // As with props, the GameObject holding each ParticleSystem is deactivated, not just
            // the system.
            p.gameObject.SetActive(false);
        }
    }

    [DevConsoleArt]
    public void TurnOnAllParticles()
    {
        var all = FindObjectsOfType(typeof(ParticleSystem));
        foreach (var x in all)
        {
            ParticleSystem p = (ParticleSystem)x;
            p.gameObject.SetActive(true);
        }
    }

    [DevConsoleArt]
    public void ChangeAllToDiffuseMood()
    {
        var all = FindObjectsOfType(typeof(Renderer));
        foreach (var x in all)
        {
            Renderer r = (Renderer)x;
            // sharedMaterials are the material assets themselves, so the shader change reaches
            // every renderer that shares them. Shader.Find runs once for each material.
            foreach (var m in r.sharedMaterials)
            {
                m.shader = Shader.Find("AetherLight/Generic/Diffuse_Mood");
            }
        }
    }

    [DevConsoleArt]
    public void ChangeAllToDiffuseMobile()
    {
        var all = FindObjectsOfType(typeof(Renderer));
        foreach (var x in all)
        {
            Renderer r = (Renderer)x;
            foreach (var m in r.sharedMaterials)
            {
                m.shader = Shader.Find("Mobile/Diffuse");
            }
        }
    }

    [DevConsoleArt]
    public void ChangeAllCutoutToDiffuse()
    {
        var all = FindObjectsOfType(typeof(Renderer));
        foreach (var x in all)
        {
            Renderer r = (Renderer)x;
            foreach (var m in r.sharedMaterials)
            {
                // Only materials whose shader name exactly matches one of the two names are
                // switched; every other material keeps its shader.
                if (m.shader.name == "AetherLight/Unique/Tree_Remap_Mood" ||
                    m.shader.name == "AetherLight/Generic/Diffuse_Mood_Transparent")
                {
                    m.shader = Shader.Find("AetherLight/Generic/Diffuse_Mood");
                }
            }
        }
    }

    [DevConsoleQA]
    public void VerifyMyself()
    {
        // Chat is enabled locally first, then an extension request "DEBUG_VERIFY_MYSELF" with an
        // empty SFSObject is sent; no response is handled here.
        GameCore.Instance.ChatEnabled = true;
        GameCore.Instance.SmartFox.Send(new ExtensionRequest("DEBUG_VERIFY_MYSELF", new SFSObject()));
    }

    [DevConsoleQA]
    [DevConsoleNonEssential]
    public void TutorialReset()
    {
        // teachingBattle is an integer set to 0 while the four flags are set to true. TutorialOff
        // uses 2 and false for the same fields.
        UIGamePanelManager.Instance.TheHUD.UITutorial.teachingBattle = 0;
        UIGamePanelManager.Instance.TheHUD.UITutorial.teachingCrafting = true;
        UIGamePanelManager.Instance.TheHUD.UITutorial.teachingHUDInteraction = true;
        UIGamePanelManager.Instance.TheHUD.UITutorial.teachingQuestInteraction = true;
        UIGamePanelManager.Instance.TheHUD.UITutorial.teachingBanterInteraction = true;
    }

    [DevConsoleNonEssential]
    [DevConsoleQA]
    public void TutorialOff()
    {
        UIGamePanelManager.Instance.TheHUD.UITutorial.teachingBattle = 2;
        UIGamePanelManager.Instance.TheHUD.UITutorial.teachingCrafting = false;
        UIGamePanelManager.Instance.TheHUD.UITutorial.teachingHUDInteraction = false;
        UIGamePanelManager.Instance.TheHUD.UITutorial.teachingQuestInteraction = false;
        UIGamePanelManager.Instance.TheHUD.UITutorial.teachingBanterInteraction = false;
    }

}
