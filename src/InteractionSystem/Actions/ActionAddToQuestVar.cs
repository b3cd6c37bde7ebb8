/*
 * Small actions that forward cutscene or trigger events to the quest system: adding to quest and
 * condition variables, starting and checking quests, completing tasks, and setting or removing
 * main-quest and global variables. Each one does all its work in DoActionImpl through the
 * QuestManager or CommandManager singletons, with no preparation step or validity checks of its
 * own.
 */
using System;
using InteractionSystem.Actions;
using QuestSystem;


namespace InteractionSystem.Actions {
	[CinemaDirector.CutsceneItemAttribute("Quest Variables", "AddToQuestVar", (CinemaDirector.CutsceneItemGenre)9)]
	public class ActionAddToQuestVar : InteractionSystem.Actions.Action {

		public string VarName = string.Empty;
		public int Amount = 1;

		protected override void DoActionImpl (InteractionContext context)
		{
			// VarName is passed both as the constructor value and as Path, and the increment goes
			// under the "amount" parameter.
			QuestEvent qEvent = new QuestEvent("AddToQuestVar", VarName);// Params: path, value
			qEvent.Path = VarName;
			qEvent.parameters["amount"] = Amount;
			QuestManager.Instance.ProcessEvent(qEvent);
		}
	}
	
	[CinemaDirector.CutsceneItemAttribute("Quest Variables", "AddToMainQuestVar", (CinemaDirector.CutsceneItemGenre)9)]
	public class ActionAddToMainQuestVar : InteractionSystem.Actions.Action {

		public string Key;
		public string Value;

		protected override void DoActionImpl (InteractionContext context)
		{
			// Skipped silently when no main quest is active.
			if(QuestManager.Instance.MainQuest != null){
				QuestManager.Instance.MainQuest.UpdateVariable (Key, Value);
			}
		}
	}
	
	
	[CinemaDirector.CutsceneItemAttribute("Quest Variables", "AddToConditionVar", (CinemaDirector.CutsceneItemGenre)9)]
	public class ActionQuestAddToConditionVar : InteractionSystem.Actions.Action {

		public string VarName = string.Empty;
		public string RoomName = string.Empty;  // USE TO ONLY EXECUTE IN A CERTAIN ROOM
		public int Amount = 1;

		protected override void DoActionImpl (InteractionContext context)
		{
			// An empty RoomName applies the change in any room. Otherwise it applies only when a
			// current room exists and its RoomKey equals RoomName exactly, so a set RoomName with
			// no current room does nothing.
			if (RoomName == string.Empty) {
				CommandManager.Instance.AddToConditionVar(VarName, Amount);
			} else if (Singleton<GameCore>.Instance.CurrentRoomObject != null && Singleton<GameCore>.Instance.CurrentRoomObject.RoomKey == RoomName) {
				CommandManager.Instance.AddToConditionVar(VarName, Amount);
			} 
		}
	}
	
	

	[CinemaDirector.CutsceneItemAttribute("Quest Variables", "StartQuest", (CinemaDirector.CutsceneItemGenre)9)]
	public class ActionStartQuest : InteractionSystem.Actions.Action {
		
		public string QuestKey = string.Empty;
		
		protected override void DoActionImpl (InteractionContext context)
		{
			QuestSystem.QuestManager.Instance.StartQuest (QuestKey, true); 
		}
	}
	
	[CinemaDirector.CutsceneItemAttribute("Quest Variables", "StartQuest", (CinemaDirector.CutsceneItemGenre)9)]
	public class ActionCheckQuests : InteractionSystem.Actions.Action {
		
		protected override void DoActionImpl (InteractionContext context)
		{
			// Passes null as the only argument to CheckQuestsAsync.
			QuestSystem.QuestManager.Instance.CheckQuestsAsync(null);
		}
	}
	

	[CinemaDirector.CutsceneItemAttribute("Quest Variables", "AddToQuestVar", (CinemaDirector.CutsceneItemGenre)9)]
	public class ActionQuestCompleteTask : InteractionSystem.Actions.Action {

		public string QuestKey = string.Empty;
		
		protected override void DoActionImpl (InteractionContext context)
		{
			// Sends a CompleteTask event whose value is QuestKey; unlike the AddToQuestVar event,
			// Path and parameters are left unset.
			QuestEvent qEvent = new QuestEvent("CompleteTask", QuestKey);// Params: path, value			
			QuestManager.Instance.ProcessEvent(qEvent);
		}
	}
	
	
	[CinemaDirector.CutsceneItemAttribute("Quest Variables", "RemoveFromMainQuestVar", (CinemaDirector.CutsceneItemGenre)9)]
	public class ActionRemoveFromMainQuestVar : InteractionSystem.Actions.Action {

		public string Key;

		protected override void DoActionImpl (InteractionContext context)
		{
			// Skipped silently when no main quest is active.
			if(QuestManager.Instance.MainQuest != null){
				QuestManager.Instance.MainQuest.RemoveVariable(Key);
			}
		}
	}
	
	
	[CinemaDirector.CutsceneItemAttribute("Quest Variables", "SetUserQuestGlobal", (CinemaDirector.CutsceneItemGenre)9)]
	public class ActionSetUserQuestGlobal : InteractionSystem.Actions.Action {
		
		public string VarName = string.Empty;
		public string Value = string.Empty;

		protected override void DoActionImpl (InteractionContext context)
		{
			// VarName and Value go straight to UpdateGlobal, and their empty defaults are passed
			// through unchecked.
			QuestSystem.QuestManager.Instance.UpdateGlobal(VarName, Value);
		}
	}

}
