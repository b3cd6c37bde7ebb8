/*
 * Evaluates text conditions by turning each line into a call on one of this component's bool
 * methods. CheckConditions splits the text into lines and stops at the first line that fails.
 * CheckCondition parses each line and runs it on this instance. The predicate methods read state
 * from the quest, prop, item, stats and game-core managers. A single instance is shared through
 * Instance, which finds an existing component or creates a persistent one.
 */
using System;
using UnityEngine;
using QuestSystem;
using Item;
using InteractionSystem.Manager;

public class ConditionManager : MonoBehaviour 
{
	
	private static ConditionManager _instance;
	
	public ConditionManager() { }
	
	/// <summary>
	/// The result is the logical AND of every line. If the split returns no lines, the result stays
	/// true.
	/// </summary>
	public bool CheckConditions(string conditions)
	{
		var conditionLines = StringUtil.SplitStringByNewlines(conditions);
		// All lines are logged before any of them is evaluated, so the log shows the whole set
		// even when evaluation stops early.
		foreach(var condition in conditionLines)
			Debug.Log("Checking Condition: " + condition);
		
		bool conditionsPass = true;
			
		foreach(var condition in conditionLines)
		{
			if(!this.CheckCondition(condition))
			{
				conditionsPass = false;
				// Later lines are skipped once one line fails.
				break;
			}
		}
		
		Debug.Log("[CONDITIONMANAGER] - Conditions returned: " + conditionsPass);
		return conditionsPass;
	}
	
	public bool CheckCondition(string conditionStr)
	{
		// Leading and trailing '#' characters are removed before the text is parsed into a call on
		// ConditionManager.
		var method = Utils.ConvertStringToMethod<ConditionManager>(conditionStr.Trim('#'));
		
		if(method.IsValid)
		{
			var result = method.Execute(this);
        	// A valid call whose result is not a bool falls through and counts as false.
        	if(result is bool)
				return (bool)result;
		}
		else
		{
			// An invalid line is logged with every parser error on its own line and then counts as
			// false.
			var error = "\"" + conditionStr + "\" Is invalid.";
			foreach(string errorMessage in method.Errors)
			{
				error += Environment.NewLine + errorMessage;
			}
			Debug.LogError(error);
		}
		return false;
	}
	
	private void Init()
	{
	}
	
	// Properties
	public static ConditionManager Instance
    {
        // FindObjectOfType is only consulted while no instance is cached. A new container survives
        // scene loads through DontDestroyOnLoad.
        get
        {
            if(_instance == null)
            {
                _instance = ((ConditionManager)FindObjectOfType(typeof(ConditionManager)));
			
                if(_instance == null)
                {
                    GameObject container = new GameObject("ConditionManager");
                    _instance = container.AddComponent<ConditionManager>();
				
                    DontDestroyOnLoad(container);
					
					// Initialize manager
					_instance.Init();
                }
            }
            return _instance;
        }
    }
    
    private void Awake()
    {
        // Each ConditionManager that wakes overwrites the cached instance, so the most recently
        // awakened one is used.
        _instance = this;
    }
    
    public bool IsDialogueFinished(string dialogueKey)
    {
        ExeQ.ExecutionGraph dialogue = QuestSystem.QuestManager.Instance.GetDialogueByKey(dialogueKey);
        return dialogue.CompletedByPlayer;
    }
    
    public bool IsDialogueSeen(string dialogueKey)
    {
        ExeQ.ExecutionGraph dialogue = QuestSystem.QuestManager.Instance.GetDialogueByKey(dialogueKey);
        return dialogue.HasSeenPlayer;
    }
    
    public bool IsPropInState(string propPath, string state)
    {
        Debug.Log(string.Format("[CONDITIONMANAGER] - Checking if \"{0}\" is in \"{1}\"", propPath, state));
        var prop = PropManager.Instance.GetCachedProp(propPath);
        if(prop != null)
        {
        	Debug.Log("Found prop " + propPath);
        	// A prop with no "state" value counts as "default", so checking for "DEFAULT" on such
        	// a prop returns true. The comparison ignores case.
        	var currentState = prop.GetString("state");
        	if(currentState == null) currentState = "default";
        	return currentState.ToLower().Equals(state.ToLower());
        }
        // A prop missing from the PropManager cache always gives false, whatever state was
        // requested.
        Debug.Log("Can't find prop: " + propPath + " probably not in correct room");
        return false;
    }
    
    public bool IsPropActive(string propPath, bool isActive)
    {
        Debug.Log(string.Format("[CONDITIONMANAGER] - Checking if \"{0}\" is in \"{1}\"", propPath, isActive));
        var prop = PropManager.Instance.GetCachedProp(propPath);
        if(prop != null)
        {
        	Debug.Log("Found prop " + propPath);
        	// True is passed as the fallback, so a prop without an "isActive" value compares as
        	// active.
        	bool isCurrentlyActive = prop.GetBoolean("isActive", true);
        	return (isCurrentlyActive == isActive);
        }
        Debug.Log("Can't find prop: " + propPath + " probably not in correct room");
        return false;
    }
    
    public bool IsQuestVarEqualTo(string questKey, string varKey, string value)
    {
    	bool isEqualTo = false;
    	var quest = QuestSystem.QuestManager.Instance.GetQuest(questKey);
    	// A missing quest or variable gives false. Otherwise the values are compared without
    	// regard to case.
    	if(quest != null && quest.Variables.ContainsKey(varKey))
    	{
    		var varValue = quest.Variables[varKey];
    		if(varValue.ToLower().Equals(value.ToLower()))
    			isEqualTo = true;
    	}
    	return isEqualTo;
    }
    
    public bool IsGlobalVarEqualTo(string varKey, string value)
    {
    	bool isEqualTo = false;
    	string varValue = QuestManager.Instance.GetGlobal(varKey);
    	// An unset global, returned as null, gives false.
    	if(varValue != null && varValue.ToLower().Equals(value.ToLower()))
    		isEqualTo = true;
    	return isEqualTo;
    }
    
    public bool HasSideQuest()
    {
    	return QuestManager.Instance.HasSideQuest;
    }
    
    public bool HasSideQuestMission()
    {
    	return QuestManager.Instance.HasSideQuestMission;
    }
    
    public bool SideQuestSlotOpen()
    {
        return QuestManager.Instance.IsSideQuestSlotAvailable;
    }
    
    public bool IsQuestVarGreaterThanOrEqual(string questKey, string varKey, int value)
    {
    	bool isEqualTo = false;
    	var quest = QuestSystem.QuestManager.Instance.GetQuest(questKey);
    	if(quest != null && quest.Variables.ContainsKey(varKey))
    	{
    		var varValue = quest.Variables[varKey];
    		// This compares numbers, not text: a stored "5" checked against 3 passes. Int32.Parse
    		// throws if the stored value is not an integer.
    		if(Int32.Parse(varValue.ToLower()) >= value)
    			isEqualTo = true;
    	}
    	return isEqualTo;
    }
    
    public bool HasItem(string itemKey, int amount)
    {
    	UserItem itemObj = ItemManager.Instance.GetUserItem(itemKey);
    	// A missing item gives false, even when the requested amount is 0.
    	if(itemObj != null && itemObj.Count >= amount)
    	{
    		return true;
    	}
    	return false;
    }
    
    public bool HasWeave(string weaveKey)
    {
    	return true;
    }
    
    public bool IsInRoom(string roomKey)
    {
    	if(GameCore.Instance.CurrentRoomObject != null
    	&& GameCore.Instance.CurrentRoomObject.RoomKey == roomKey)
    	{
    		return true;
    	}
    	return false;
    }
    
    public bool IsRoomEnemyCount(string roomKey, int value)
    {
    	// The check needs three things: the current room's key matches, the room is an
    	// ExplorableRoomLogic, and its mob count equals value exactly. For example, 2 mobs checked
    	// against 3 gives false.
    	if(GameCore.Instance.CurrentRoomObject != null
    	&& GameCore.Instance.CurrentRoomObject.RoomKey == roomKey 
    	&& GameCore.Instance.CurrentRoomObject is ExplorableRoomLogic)
    	{
    		var explorableRoom = (GameCore.Instance.CurrentRoomObject as ExplorableRoomLogic);
    		if(explorableRoom.Mobs.Count == value)
    		{
    			return true;
    		}
    	}
    	return false;
    }
    
    public bool IsQuestStarted(string questKey)
    {
    	var quest = QuestSystem.QuestManager.Instance.GetQuest(questKey);
    	if(quest == null) return false;
    	return quest.IsAccepted;
    }
    
    public bool IsQuestComplete(string questKey)
    {
    	var quest = QuestSystem.QuestManager.Instance.GetQuest(questKey);
    	if(quest == null) return false;
    	return quest.IsCompleted;
    }
    
    public bool MeetsOrExceedsLevel(int level)
    {
    	// The level test is inclusive: level 5 meets a requirement of 5.
    	if(StatsManager.Instance.CurrentLevel >= level)
    	{
    		return true;
    	}
    	return false;
    }
    
    public bool IsConditionComplete(string questKey, int conditionNum)
    {
    	var quest = QuestSystem.QuestManager.Instance.GetQuest(questKey);
    	if(quest == null) return false;
    	return false;
    }
}
