using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ExeQ;
using Xml;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Util;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Entities.Variables;
using Requests;
using Map;
using Transition;

namespace QuestSystem {
	/// <summary>
	/// The QuestManager is the main interface to the Quest Resture system.
	/// </summary>
	[AddComponentMenu("")]
	public class QuestManager : MonoBehaviour
	{
		#region APIS
		#region Fields
		public List<Quest> activeQuests = new List<Quest>(0);
		public List<Quest> allQuests = new List<Quest>(0);
		private Dictionary<string, Quest> nextCharacterQuests = new Dictionary<string, Quest>(); // NPC Key | Quest
		public Dictionary<string, Dictionary<string, ExecutionGraph>> npcDialogue = new Dictionary<string, Dictionary<string, ExecutionGraph>>(0); // NPC Key | Dialog Key | Graph
		public Dictionary<string, ExecutionGraph> allActiveDialogues = new Dictionary<string, ExecutionGraph>(0);
		// Dictionary that is my cache of all known Dialogues "Dialogue Key | Exeq generated graph"
		public Dictionary<string, ExecutionGraph> allDialogues = new Dictionary<string, ExecutionGraph>(0);

		public bool UseInEpisodeOverride;
		public EpisodeCode InEpisodeOverride;

		public OnQuestStarted onQuestStart;
		public OnQuestDropped onQuestDrop;
		public OnQuestHandin onQuestHandin;
		public OnQuestTaskStarted onQuestTaskStart;
		public OnQuestTaskCompleted onQuestTaskComplete;

		// Don't show main quest dialogue to the user until they hit the respective level
		// Disables Giver dialog and character quests too
		public bool WaitingForMainQuest;
		bool isCharacterSidequestOfferScheduled;

		
		private Dictionary<string, string> userQuestGlobals = new Dictionary<string, string>(0);

		public bool Quickstart_UnlockAllEpisodes;

		private bool questsInitialised;
		private bool varsInitialised;
		private bool globalsInitialised;

		#endregion
		#region Singleton and Set Up
	    private static QuestManager _instance;

		public static QuestManager Instance
		{
			get
			{
				if (_instance == null)
				{
					// Uses an existing component in the scene if there is one. Otherwise it
					// creates one that survives scene loads.
					_instance = (QuestManager)FindObjectOfType(typeof(QuestManager));
					if (_instance == null)
					{
						GameObject go = new GameObject("_QuestManager");
						_instance = go.AddComponent<QuestManager>();
						DontDestroyOnLoad(go);
					}
				}
				return _instance;
			}
		}

		public static bool IsCreated
		{
			get
			{
				return _instance != null;
			}
		}

	    private Sfs2X.SmartFox smartFox
	    {
	        get
	        {
		        return GameCore.Instance.SmartFox;
	        }
	    }

		private ExecutionGraph activeGraph = null;

		const int MaxSidequests = 3;
		const float MinSidequestPollTime = 60f;
		const float MaxSidequestPollTime = 90f;
		const string GlobalChooseDialogQuestText = "Hey, what do you want to talk about?";
		const string LastMainQuestGlobalKey = "LastMainQuest";
		const string CurrentRegionGlobalKey = "region";
		const string CurrentLastRegionGlobalKey = "lastRegion";

		// UserVariable which has all the user globals packed within it
		const string UserQuestGlobalsUserVarKey = "globals";

		const string GET_NEXT_CHARACTER_QUEST = "GET_NEXT_CHARACTER_QUEST";

	    // Offering Sidequests to the player
	    float lastSQOfferTime = 0f;
	    string lastSQOfferNpc = string.Empty;

	    /// <summary>
	    /// Public interface to get the key of the region that the user should be in to start their current
	    /// main quest.
	    /// </summary>
		public string CurrentRegionKey
	    {
		    get
		    {
				string regionKey = null;

				if (globalsInitialised)
				{
					// The last region is preferred over the current region. A battle room maps to
					// its respawn room, so the player never resumes inside a battle. Example: with
					// lastRegion empty, "region" is used, and if that is empty too, the controller
					// default is used.
					userQuestGlobals.TryGetValue(CurrentLastRegionGlobalKey, out regionKey);

					if (RegionController.IsBattleRoom(regionKey))
						regionKey =  RegionController.GetBattleRespawnRoomKey(regionKey);

					if (string.IsNullOrEmpty(regionKey))
						userQuestGlobals.TryGetValue(CurrentRegionGlobalKey, out regionKey);
				}
				else
				{
					// The default region key is still returned below, so callers get a usable key
					// before globals load.
					Debug.LogError("[QUEST] Returning default region key, globals uninitialised");
				}

				if (string.IsNullOrEmpty(regionKey))
					regionKey = RegionController.DefaultRegionKey();

				return regionKey;
			}
	    }

	    /// <summary>
	    /// When completing the final main quest of an episode, the player is "teleported" out of the episode, this
	    /// field is used when checking for a new episode to remember the main quest that they are leaving.
	    /// </summary>
	    public string PreviousMainQuestKey
	    {
		    get
		    {
				if (globalsInitialised == false)
				{
					Debug.LogError("[QUEST] Can't get previous main quest key, globals uninitialised");
					return null;
				}

				string mqKey;
				userQuestGlobals.TryGetValue(LastMainQuestGlobalKey, out mqKey);

			    return mqKey;
		    }

		    set
			{
				UpdateGlobal(LastMainQuestGlobalKey, value);
			}
	    }

		public Quest PreviousMainQuest { get; set; }

		// The user variables initializing are semi-optional depending on if they already exist
		// they will only initialize if they didn't exist and thus the user must have them set to something on first connection
		public bool ReadyForRoomLoad
		{
			get
			{
				// Both sides are plain bool fields, so the non-short-circuit & gives the same
				// result as &&.
				return varsInitialised & globalsInitialised;
			}
		}

		public bool Ready
		{
			get
			{
				return questsInitialised & varsInitialised & globalsInitialised;
			}
		}

		void Awake()
		{
			GameCore.Instance.OnLocalUserVariableUpdate += HandleLocalUserVariableUpdate;
		}

		void OnDestroy()
		{
			if (GameCore.IsCreated) {
				GameCore.Instance.OnLocalUserVariableUpdate -= HandleLocalUserVariableUpdate;
			}
		}

		void HandleLocalUserVariableUpdate(User user, ArrayList changedVars)
		{
			// Episode values are rebuilt only when their variable appears in the change list. The
			// first update of any variable marks the vars as initialised.
			if (changedVars.Contains("episode"))
				CurrentEpisode = Episode.FromSFSObject(GameCore.Instance.LocalUser.GetVariable("episode").GetSFSObjectValue());

			if (changedVars.Contains("nextEpisode"))
				NextEpisode = Episode.FromSFSObject(GameCore.Instance.LocalUser.GetVariable("nextEpisode").GetSFSObjectValue());

			if (!varsInitialised)
				varsInitialised = true;
		}
		#endregion
		#region Init and SFS Request Methods
	    // Sends a request to the server to retrieve all quests for player
	    public void Init()
	    {
			questsInitialised = false;
			varsInitialised = false;
			globalsInitialised = false;
			WaitingForMainQuest = false;
			isCharacterSidequestOfferScheduled = false;

			// Stopping coroutines drops any pending side quest offer and any quest start in
			// progress, which is why the schedule flag is reset above.
			StopAllCoroutines();
			// Get User Quests
			SFSObject data = new SFSObject();
			data.PutUtfString("USER_NAME", smartFox.MySelf.Name);
			// Every extension response arrives through this one event. The listener is added
			// before sending, and the handler ignores other commands.
			smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetUserQuestsExtensionResponse);
			smartFox.Send(new ExtensionRequest("GET_USER_QUESTS", data));

			nextCharacterQuests.Clear();

			LoadNpcDefinitions();
		    LoadUserQuestGlobals();

		    lastSQOfferNpc = string.Empty;
		    lastSQOfferTime = 0f;

			if (Quickstart_UnlockAllEpisodes) {
				CommandManager.Instance.Quickstarter_UnlockEpisode("LIFEPASS");
			}

		}

		void OnGetUserQuestsExtensionResponse(BaseEvent evt)
		{
			string cmd = (string)evt.Params["cmd"];
			SFSObject response = (SFSObject)evt.Params["params"];
			if (cmd == "GET_USER_QUESTS")
			{
				// The listener is removed whatever the result code. After a failure no retry
				// happens, and questsInitialised stays false.
				smartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetUserQuestsExtensionResponse);
				string result = response.GetUtfString("RESULT_CODE");
				
				// OK Result Code
				if (result == "OK")
				{
					if (response.GetSFSArray("QUESTS") is SFSArray)
					{
						SFSArray quests = (SFSArray)response.GetSFSArray("QUESTS");
						// New lists replace the old ones instead of clearing them. Anything still
						// holding the previous lists keeps the old contents.
						activeQuests = new List<Quest>();
						allQuests = new List<Quest>();
						foreach (SFSObject sfsq in quests)
						{
							// Create Quest Object for each one
							Quest q = new Quest();
							q.FromDefinitionSFSObject(sfsq);
							q.FromUserSFSObject(sfsq);
							//add quest to activeQuests if it has not yet been handed in
							if (!q.IsHandedIn)
								activeQuests.Add(q);
							// Create the rooms for this quest
							if (sfsq.GetSFSArray("ROOMS") is SFSArray)
							{
								SFSArray rooms = (SFSArray)sfsq.GetSFSArray("ROOMS");
								if (rooms != null)
								{
									foreach (SFSObject sfsr in rooms)
									{
										QuestRoomData qr = new QuestRoomData();
										qr.RoomKey = sfsr.GetUtfString("KEY");
										qr.IsUnique = sfsr.GetBool("ISUNIQUE");
										q.questRooms.Add(qr);
									}
								}
							}

							// Insert into lists
							allQuests.Add(q);
						}
					}

					// This is called after quest globals are initialised.

					Action<bool> callback = questFound =>
					{
						if (!questFound)
						{
							PreviousMainQuest = GetQuest(PreviousMainQuestKey);
						}

						CheckQuestsAsync(null);

						questsInitialised = true;
					};

					// A player counts as brand new when no active quest is of type MAIN.
					bool isBrandNew = MainQuest == null;
					// Hack: once more not doing the brand-new experience, set this to false
					if (GameCore.Instance.isQuickstarting)
						isBrandNew = false;


					// If the server returns no main quest, GoToNextMainQuest never calls this
					// callback. WaitingForMainQuest then stays true and Ready stays false.
					if (isBrandNew)
					{
						Instance.GoToNextMainQuest(callback);
					}
					else
					{
						callback(true);
					} 						
				}
				else
				{
					Debug.LogError("Failed to load while getting user quests");
				}
			}
		}

		public void CacheDialogue(string graphKey, ExecutionGraph graph)
		{
			allActiveDialogues[graphKey] = graph;
		}
		  
		private void LoadNpcDefinitions()
		{
			SFSObject data = new SFSObject();
			data.PutUtfString("USER_NAME", smartFox.MySelf.Name);
			smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetNpcDefinitionsExtensionResponse);
			smartFox.Send(new ExtensionRequest("GET_NPC_DEFINITIONS", data));
			Debug.Log("Sent GET_NPC_DEFINITIONS request");
		}

		void OnGetNpcDefinitionsExtensionResponse(BaseEvent evt)
		{
			string cmd = (string)evt.Params["cmd"];
			SFSObject response = (SFSObject)evt.Params["params"];
			if (cmd == "GET_NPC_DEFINITIONS")
			{
				smartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetNpcDefinitionsExtensionResponse);
				string result = response.GetUtfString("RESULT_CODE");
				
				// OK Result Code
				if (result == "OK")
				{
					string[] npcs = response.GetUtfStringArray("NPCS");
					if (npcs != null)
					{
						for (int i = 0; i < npcs.Length; i++)
						{
							// For each NPC
							XMLNode nnode = XMLNodeHandler.convert(npcs[i]);
							Dictionary<string, ExecutionGraph> graphs = new Dictionary<string, ExecutionGraph>();
							// Check element type and load each execution graph specified
							XMLNode npc = nnode.GetFirstNodeOfType("details");
							if (npc != null)
							{
								List<XMLNode> allDetails = npc.GetNodesOfType("exeq");
								for (int j=0;j<allDetails.Count;j++)
								{
										ExecutionGraph g = new ExecutionGraph();
										g.FromXML(allDetails[j]);
										// A repeated dialogue name within one NPC makes Add throw.
										// A repeated NPC key further down the array replaces the
										// earlier NPC's graphs.
										graphs.Add(allDetails[j].GetString("name"), g);
								}
							}

							npcDialogue[nnode.GetString("key")] = graphs;
						}
					}
				}
				else
				{
					Debug.Log("ERROR: Npcs failed to load");
				}
			}
		}
		#endregion
		#region Episode API
		public Episode CurrentEpisode { get; private set; }

		public Episode NextEpisode { get; private set; }

		public bool IsInEpisode(EpisodeCode episode)
		{

			// In the editor, the override replaces every check below, including the NONE and
			// permission checks.
			if (Utils.IsEditor && UseInEpisodeOverride)
				return episode == InEpisodeOverride;

			if (episode == EpisodeCode.None)
				return true;

			if (!PermissionManager.Instance.HasEpisode(episode))
				return false;

			var curEpisode = CurrentEpisode;

			// With no current episode, any episode the player owns counts as being in.
			if (curEpisode.Code == EpisodeCode.None)
				return true;

			return (curEpisode.Code == episode);
		}

		public void EndEpisode(EpisodeCode code, Action<bool> onComplete)
		{
			StartCoroutine(EndEpisodeCoroutine(code, onComplete));
		}

		private IEnumerator EndEpisodeCoroutine(EpisodeCode code, Action<bool> onComplete)
		{
			var currEpisode = CurrentEpisode;
			if (currEpisode.Code != code)
			{
				Debug.LogError("Could not end episode " + code + ", currently on " + currEpisode.Code);
				if (onComplete != null)
					onComplete(false);
				yield break;
			}

			bool isBusy = true;

			EndUserEpisodeElement element = new EndUserEpisodeElement(
				(Episode q) => {
					currEpisode = q;
					isBusy = false;
					return true;
				});

			element.Apply(currEpisode);

			// The transaction element goes onto the stack only after its apply callback has run
			// and updated the episode.
			while (isBusy)
				yield return null;

			// onComplete receives true once the element is queued, not when the server confirms
			// it.
			Singleton<RequestManager>.Instance.UserTransactionStack.Add(smartFox, element);

			if (onComplete != null)
				onComplete(true);
		}
		#endregion
		#region Global Variables
		private void LoadUserQuestGlobals()
		{
			SFSObject data = new SFSObject();
			data.PutUtfString("USER_NAME", smartFox.MySelf.Name);
			smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetUserQuestGlobalsExtensionResponse);
			smartFox.Send(new ExtensionRequest("GET_USER_QUEST_GLOBALS", data));
			Debug.Log("Sent GET_USER_QUEST_GLOBALS request");
		}

		void OnGetUserQuestGlobalsExtensionResponse(BaseEvent evt)
		{
			string cmd = (string)evt.Params["cmd"];
			SFSObject response = (SFSObject)evt.Params["params"];
			if (cmd == "GET_USER_QUEST_GLOBALS")
			{
				Debug.Log("User globals received");
				smartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, OnGetUserQuestGlobalsExtensionResponse);
				string result = response.GetUtfString("RESULT_CODE");
				
				// OK Result Code
				if (result == "OK")
				{
					userQuestGlobals = new Dictionary<string, string>();
					string globals = response.GetUtfString(UserQuestGlobalsUserVarKey);
					if (globals != null)
					{
						var varsXML = XMLNodeHandler.convert(globals);
						var vars = varsXML.GetNodesOfType("var");

						foreach (XMLNode vnode in vars)
						{
							// When a key appears more than once, the last value wins.
							userQuestGlobals[vnode.GetString("key")] = vnode.GetTextNode("value");
						}
					}
					// Globals count as initialised only after an OK response. A failed load leaves
					// ReadyForRoomLoad false.
					globalsInitialised = true;
				}
				else
				{
					Debug.LogError("User quest globals failed to load");
				}
			}
		}

		// This method allows us to update an entire collection of user globals for quests
		// sending them all to the server at once to try to re-intialize them in a single hit / write to the database.
		// This should be the preferred method of setting globals.
		public void UpdateGlobal(Dictionary<string, string> newValues)
		{
			foreach (var kvp in newValues)
			{
				string oldValue;
				if (userQuestGlobals.TryGetValue(kvp.Key, out oldValue))
				{
					if (oldValue == kvp.Value)
					{
						continue;
					}
				}

				userQuestGlobals[kvp.Key] = kvp.Value;
			}

			GameCore.Instance.SendUserVariableUpdate(UserQuestGlobalsUserVarKey, GlobalsToXML().ToString(), VariableType.STRING);

		}

		// It is bad style to shove all your globals around, instead individual values in game should be trying to use this
		// to update their individual values on demand. (quest system should be the only user of UpdateGlobal(Dictionary<string, string> newValues)
		public void UpdateGlobal(string name, string newValue)
		{
			// if we already have this name
			string oldValue;
			// An unchanged value sends nothing. Any change resends the full globals XML, not only
			// this entry.
			if (userQuestGlobals.TryGetValue(name, out oldValue))
			{
				// don't update if the value is already correct
				if (oldValue == newValue)
				{
					return;
				}
			}

			userQuestGlobals[name] = newValue;

			GameCore.Instance.SendUserVariableUpdate(UserQuestGlobalsUserVarKey, GlobalsToXML().ToString(), VariableType.STRING);
		}

		public string GetGlobal(string name)
		{
			string val;
			userQuestGlobals.TryGetValue(name, out val);
			return val;
		}

		private XMLNode GlobalsToXML()
		{
			// The root name, the var nodes, the key attribute and the value text node must match
			// what OnGetUserQuestGlobalsExtensionResponse parses.
			XMLNode varsXML = new XMLNode(UserQuestGlobalsUserVarKey);
			foreach (var kvp in userQuestGlobals)
			{
				XMLNode xml = new XMLNode("var");

				xml.SetAttribute("key", kvp.Key);
				xml.AddTextNode("value", kvp.Value);

				varsXML.AddNode(xml);
			}

			return varsXML;
		}
		#endregion
		#region API Specific Methods

		// Finds the correct NPC dialog observing the following rules:
		// Active Main Quest > Active Side Quests > Default Dialog | Item Adhock, one will be return by priority.
		// If no dialog is found, a basic one will be created on the spot and returned.
		// That will help soften the stutter
		public ExecutionGraph GetNpcDialogue(string npcName)
		{
			// Check if we have a pending quest for this NPC
			Dictionary<Quest, ExecutionGraph> foundSideQuestGraphs = new Dictionary<Quest, ExecutionGraph>();
			bool pendingTask = false;

			// Check for an existing side quest waiting to be handed in to this NPC
			bool existingSidequest = activeQuests.Exists(q => q.GiverKey == npcName && q.QuestType == QuestType.SIDE);

			// Check for main quest dialogue
			if (HasMainQuest)
			{
				Quest quest = Instance.MainQuest;
				var graph = quest.FindNPCDialogue(npcName);
				if (graph != null)
					foundSideQuestGraphs.Add(quest, graph);
				pendingTask = quest.HasNpcTaskDialogue(npcName);
			}

			// Find the list of quest dialogues from quests that are not yet complete
			Debug.Log("Getting NPC Dialogue - determining whether to show sidequest info: " + GameCore.Instance.CurrentRoomObject.SupressSideQuests);

			if (!GameCore.Instance.CurrentRoomObject.SupressSideQuests)
			{
				foreach (var q in FindActiveSidequests())
				{
					var graph = q.FindNPCDialogue(npcName);

					// A side quest graph counts only when it has a node that can be shown, even if
					// that node may be empty.
					if (graph != null && graph.NextInputNode() != null) // test to ensure the graph has a node that is "viewable" may still be empty
						foundSideQuestGraphs.Add(q, graph);
				}
			}


			// Pre-cache the next character quest known to the server
			// Offer a character quest if there's one to offer in this conversation
			// Take priority over any quest handin

			if (!existingSidequest && GetNextCharacterQuest(npcName) == null)
			{
				PrecacheNextCharacterQuest(npcName);
			}

			ExecutionGraph outgraph = null;

			// A character quest offer comes before any quest dialogue found above. It is skipped
			// only when the main quest has a task dialogue for this NPC, when a side quest from
			// this giver is already active, or when no side quest slot is free.
			if (!pendingTask && existingSidequest == false && IsSideQuestSlotAvailable)
			{

				// The same NPC can repeat its offer only after 20 seconds of game time. A
				// different NPC can offer straight away.
				if (npcName != lastSQOfferNpc || (Time.time - lastSQOfferTime) > 20f)
				{
					outgraph = GetGiveCharacterQuestDialogue(npcName);
					if (outgraph != null)
					{
						lastSQOfferNpc = npcName;
						lastSQOfferTime = Time.time;
						return outgraph;
					}
				}
			}

			switch (foundSideQuestGraphs.Count)
			{
			case 0:
				// No quest dialogue, get the default NPC dialogue

				if (npcDialogue.ContainsKey(npcName))
				{
					Debug.Log("Default Dialog found [" + npcName + "] with [" + npcDialogue[npcName].Count + "] dialogs");
					foreach (string s in npcDialogue[npcName].Keys)
					{
						Debug.Log("  [" + s + "]");
					}
				}
				if (npcDialogue.ContainsKey(npcName) && npcDialogue[npcName].ContainsKey("Default"))
				{
					outgraph = npcDialogue[npcName]["Default"];
				}

				break;
			case 1:
				// Single quest dialogue, get it
				outgraph = foundSideQuestGraphs.Values.First();
				break;
			default:
				// Multiple quest dialogues, build the choice dialogue and return that!
				List<string> questList = new List<string>();
				List<string> subdialog = new List<string>();
				foreach (KeyValuePair<Quest, ExecutionGraph> kvp in foundSideQuestGraphs)
				{
					string d = kvp.Key.name;
					if (!String.IsNullOrEmpty(kvp.Key.QuestionText))
					{
						d = kvp.Key.QuestionText;
					}
					questList.Add(d);
					subdialog.Add(d);
				}
				outgraph = new ExecutionGraph();

				ConversationNode cn = new ConversationNode(GlobalChooseDialogQuestText, questList, subdialog);

				outgraph.AddNode(cn);

				// Choice i leads to the enter-graph node with id i + 1, which leaves id 0 for the
				// conversation node. With two quests, choice 0 goes to node 1 and choice 1 goes to
				// node 2. Both loops walk the dictionary unchanged, so question order and subgraph
				// order line up.
				int dLoop = 0;
				foreach (KeyValuePair<Quest, ExecutionGraph> kvp in foundSideQuestGraphs)
				{
					int cidx = dLoop+1;
					// Create node
					ExeQ.EnterGraphNode egn = new ExeQ.EnterGraphNode();
					egn.Init(cidx, ExecutionNode.Type.EnterGraph);

					// Set Graph to subgraph
					egn.Graph = kvp.Value;

					// Add node to graph
					outgraph.AddNode(egn);

					// Add link
					cn.outputs.Add(new ExecutionNode.NodeLink(dLoop, cidx));

					dLoop++;
				}

				break;
			}

			// Any NPC with no quest or default dialogue still gets a one-line greeting, so callers
			// never receive null.
			if (outgraph == null)
			{
				// Fall back to a simple greeting
				string exegraph = "<exg name='example1' >\n" + 
					"\t\t\t\t  <node id='0' type='Dialogue'>\n" +
					"\t\t\t\t\t<text>Hello!</text>  \n" +
					"\t\t\t\t   \t<choice nodeId='1'>Hi!</choice>\n" +
					"\t\t\t\t  </node> \n" +
					"\t\t\t\t  <node id='1' type='End'>\n" +
					"\t\t\t\t  </node> \n" +
					"\t\t\t\t</exg>";

				var exegraphxml = XMLNodeHandler.convert(exegraph);

				outgraph = new ExecutionGraph();
				outgraph.FromXML(exegraphxml);
			}

			return outgraph;
		}

		private ExecutionGraph GetGiveCharacterQuestDialogue(string npcName)
		{
			var questToOffer = GetNextCharacterQuest(npcName);
			if (questToOffer == null)
			{
				return null;
			}

			if (!ConditionManager.Instance.CheckConditions(questToOffer.PrerequisiteConditions))
			{
				return null;
			}

			string giverText = null;

			if (!string.IsNullOrEmpty (questToOffer.GiverText))
			{
				giverText = questToOffer.GiverText;
			}
			else if (!string.IsNullOrEmpty(questToOffer.InitialText))
			{
				giverText = questToOffer.InitialText;
			}
			else
			{
				Debug.LogWarning("[Quest] Using default giver text for character quest dialog for npc " + npcName);
				giverText = "Can you please help me?";
			}

			ExecutionGraph helperTaskDialogue = questToOffer.FindNPCDialogue(npcName);

			return CreateGiveQuestDialogue(npcName, giverText, questToOffer.key, helperTaskDialogue != null ? helperTaskDialogue.graphKey : string.Empty);
		}

		private ExecutionGraph CreateGiveQuestDialogue(string npcKey, string helpText, string questKey, string dialogueKey)
		{
			if (string.IsNullOrEmpty(helpText))
			{
				Debug.LogWarning("[QUEST] Quest " + questKey + " has no giver dialog in Articy, using the default " +
					"line");
				helpText = "I need some help. Are you able to lend me a hand?";
			}

			var xml = string.Format(@"<exeq name='Character quest'>
                <node id='0' type='Start'>
                    <out nodeId='2'/>
                </node>
                <node id='2' type='Dialogue'>
                    <out nodeId='3'/>
                    <out nodeId='4'/>
                    <choice>I can help</choice>
                    <choice>Not right now</choice>
                    <choiceText>Sure, I'll help!</choiceText>
                    <choiceText>Sorry, I'm busy right now.</choiceText>
                    <text>" + helpText + @"</text>
                </node>
                <node id='3' type='Dialogue'>
                    <out nodeId='5'/>
                    <text>Thank you.</text>
                </node>
                <node id='5' type='Command'>
                        <out nodeId='6'/>
                    <commands>StartQuest(" + questKey + @")</commands>
                </node>
                <node id='4' type='Dialogue'>
                    <text>Ok.</text>
                </node>
                <node id='6' type='Command'>
                    <commands>BeginDialogType(""" + npcKey + @""",""" + dialogueKey + @"""," + true + @")</commands>
                </node>
            </exeq>", npcKey);

			var xmlTest = XMLNodeHandler.convert(xml);
			ExecutionGraph eg = new ExecutionGraph();
			eg.FromXML(xmlTest);
			return eg;
		}

		public ExecutionGraph GetNpcItemDialogue(string npcName, string itemKey)
		{
			// Check if this item matches the current objective of this main quest 
			// Main quest's dialogue gets priority over side quests. Maintain this order.
			if (HasMainQuest)
			{
				var g = Instance.MainQuest.FindNPCItemDialogue(npcName, itemKey);
				if (g != null)
					return g;
			}

			// Check if this item matches the current objective of any active sub quests
			if (!GameCore.Instance.CurrentRoomObject.SupressSideQuests)
			{
				foreach (var q in FindActiveSidequests())
				{
					var graph = q.FindNPCItemDialogue(npcName, itemKey);
					if (graph != null)
						return graph;
				}
			}

			// No active dialogue, return the default NPC item response
			if (npcDialogue.ContainsKey(npcName))
			{
				if (npcDialogue[npcName].ContainsKey(itemKey))
					return npcDialogue[npcName][itemKey];
				else if (npcDialogue[npcName].ContainsKey("Default_Item"))
					return npcDialogue[npcName]["Default_Item"];
			}
			return null;
		}

		// Finds the dialog in the collection of known dialogs.
		public ExecutionGraph GetDialogueByKey(string dialogueKey)
		{
			if (allActiveDialogues.ContainsKey(dialogueKey))
			{
				return allActiveDialogues[dialogueKey];
			}
			else
			{
				Debug.LogError("Cannot find dialogue [" + dialogueKey + "]");
			}
			return null;
		}

		public void EndGraph()
		{
			activeGraph = null;
		}

		public void PrecacheNextCharacterQuest(string npcKey, bool force = false)
		{
			if (force || GetNextCharacterQuest(npcKey) == null)
			{
				// Send to server to get next character quest
				SFSObject parameters = new SFSObject();
				parameters.PutUtfString("GIVER", npcKey);
				EventListenerDelegate listener = null;
				// The listener refers to itself so it can unregister. It skips responses for other
				// commands and other givers, which lets precaches for several NPCs be in flight at
				// once.
				listener = (BaseEvent evt) =>
				{
					string cmd = evt.Params[ "cmd" ] as string;

					if ( cmd != GET_NEXT_CHARACTER_QUEST )
					{
						// Not intended for us so ignore it
						return;
					}

					ISFSObject parameters2 = evt.Params[ "params" ] as ISFSObject;
					string npc = parameters2.GetUtfString( "GIVER" );

					if ( npc != npcKey )
					{
						// Not intended for us so ignore it
						return;
					}

					smartFox.RemoveEventListener(SFSEvent.EXTENSION_RESPONSE, listener);

					string resultCode = parameters2.GetUtfString( "RESULT_CODE" );
					// The listener has already been removed, so a failed request stores nothing
					// and the next conversation asks again.
					if (resultCode != "OK")
					{
						string resultMessage = parameters2.GetUtfString( "RESULT_MESSAGE" );
						Debug.LogError("[Quest] Failed to get next character quest for " + npc + ". Server error: " +
							resultMessage);
						return;
					}

					ISFSObject foundQuest = parameters2.GetSFSObject("QUEST");
					if (foundQuest != null)
					{
						Quest quest = new Quest();
						quest.FromDefinitionSFSObject(foundQuest);
						StoreNextCharacterQuest(npc, quest);
					}
				};
				smartFox.AddEventListener(SFSEvent.EXTENSION_RESPONSE, listener);
				smartFox.Send( new ExtensionRequest( GET_NEXT_CHARACTER_QUEST, parameters ) );
			}
		}

		private void StoreNextCharacterQuest(string npcKey, Quest quest)
		{
			if (quest == null)
			{
				return;
			}

			if (string.IsNullOrEmpty(npcKey))
			{
				Debug.LogError("[Quest] Can't store character quest with null/empty npc key");
				return;
			}

			Quest existingCharacterQuest;
			nextCharacterQuests.TryGetValue(npcKey, out existingCharacterQuest);

			if (existingCharacterQuest != null)
			{
				Debug.LogWarning("[Quest] Overwriting next character quest " + existingCharacterQuest.QuestKey + " for NPC " +
					npcKey);
			}

			nextCharacterQuests[npcKey] = quest;
			Debug.Log("[Quest] Stored next character quest " + quest.QuestKey + " for NPC " + npcKey);
		}

		public void ClearNextCharacterQuest(string npcKey, string questKeyToClear = null)
		{
			Quest existingCharacterQuest;
			nextCharacterQuests.TryGetValue(npcKey, out existingCharacterQuest);

			// If a quest key is specified, only remove if they match
			if (!string.IsNullOrEmpty(questKeyToClear) && existingCharacterQuest != null && questKeyToClear != existingCharacterQuest.QuestKey)
			{
				return;
			}

			nextCharacterQuests.Remove(npcKey);

			if (existingCharacterQuest != null)
			{
				Debug.Log("[Quest] Cleared next character quest " + existingCharacterQuest.QuestKey + " for NPC " + npcKey);
			}
			else
			{
				Debug.Log("[Quest] Cleared next character quest for NPC " + npcKey);
			}
		}

		private Quest GetNextCharacterQuest(string npcKey)
		{
			if (string.IsNullOrEmpty(npcKey))
			{
				return null;
			}

			Quest nextCharacterQuest;
			nextCharacterQuests.TryGetValue(npcKey, out nextCharacterQuest);

			return nextCharacterQuest;
		}

		public bool HasMainQuest
		{
			get
			{
				Quest q = MainQuest;
				return (q != null);
			}
		}

		public Quest MainQuest
		{
			get
			{
				// Returns the first MAIN quest in list order. Any later MAIN quest is never seen
				// here.
				for (int i = 0; i < activeQuests.Count; i++)
				{
					Quest q = activeQuests[i];
					if (q.QuestType == QuestType.MAIN)
						return q;
				}
				return null;
			}
		}

		public void CheckQuestsAsync(Action onComplete)
		{
			StartCoroutine(CheckQuestsCoroutine(onComplete));
		}

		IEnumerator CheckQuestsCoroutine(Action onComplete)
		{
			SafeCoroutine subroutine = Instance.StartSafeCoroutine(CheckQuestsSubCoroutine());

			// the wait
			yield return subroutine.coroutine;

			if (onComplete != null)
				onComplete();
		}

		IEnumerator CheckQuestsSubCoroutine()
		{
			bool isBusy = false;
			int i = 0;
			// Quests are checked one at a time, each waiting for the previous check to call back.
			// Count is read on every pass, so quests added during checking are checked too.
			while (i < activeQuests.Count)
			{
				var q = activeQuests[i];
				isBusy = true;

				q.CheckQuestAsync(()=>{
					isBusy = false;
				});

				while (isBusy)
					yield return null;

				++i;
			}
		}

		// Overload for handing in quests
		public void DropQuest(Quest quest)
		{
			DropQuest(quest, false);
		}

		// Handing in quests uses the same RPC and execution path as dropping quests.
		// If this debug option is set, any quest in the list will be eligible to be dropped even if its state is "completed"
		// 2016-04-12: The allowDropCompleted option has now been used for actually handing in quests outside of th DEBUG_UI
		public void DropQuest(Quest quest, bool allowDropCompleted)
		{
			if (quest == null)
				return;

			// Completed quests are left alone unless allowDropCompleted is set, and that flag is
			// the hand-in path.
			if (!allowDropCompleted && quest.IsCompleted)
				return;

			// Optimistically 
			activeQuests.Remove(quest);

			if (onQuestDrop != null)
				onQuestDrop(quest);
		}

		public Quest GetQuest(string questKey)
		{
			if (String.IsNullOrEmpty(questKey))
				return null;

			// This matches keys case-insensitively, unlike the default FindAcceptedQuest.
			return allQuests.FirstOrDefault(q => q.QuestKey.Equals(questKey, StringComparison.OrdinalIgnoreCase));
		}

		public bool MeetsPrerequisites(Quest quest, bool checkQuests = true, bool checkItems = true, bool checkLevel = true)
		{
			// No pre-reqs, always meets!
			if (quest.prerequisites == null)
				return true;

			// Iterate over each pre-req and check it
			foreach (BaseQuestPrerequisite bqp in quest.prerequisites)
			{
				// A prerequisite of another type, or one whose check flag is false, is skipped and
				// counts as met.
				if (bqp is ItemPrerequisite && checkItems)
				{
					ItemPrerequisite ip = (ItemPrerequisite)bqp;
					if (!ConditionManager.Instance.HasItem(ip.ItemKey, ip.ItemAmount))
					{
						// The item check failed - we're done, FALSE
						return false;
					}
				}
				else if (bqp is QuestPrerequisite && checkQuests)
				{
					QuestPrerequisite qp = (QuestPrerequisite)bqp;
					if (!ConditionManager.Instance.IsQuestComplete(qp.QuestKey))
					{
						return false;
					}
				}
				else if (bqp is LevelPrerequisite && checkLevel)
				{
					LevelPrerequisite lp = (LevelPrerequisite)bqp;
					if ( !ConditionManager.Instance.MeetsOrExceedsLevel( lp.CharLevelId ) )
					{
						return false;
					}
				}

			}
			// All prerequisites met
			return true;
		}

		// Returns the last level prerequisite id if found, or 0 if there are no level prerequisites
		public int GetQuestPrereqLevel(Quest quest)
		{
			LevelPrerequisite levelPrereq = null;
			// Unlike MeetsPrerequisites, this expects prerequisites to be non-null. When there are
			// several level prerequisites, the last one wins.
			foreach(BaseQuestPrerequisite bqp in quest.prerequisites)
			{
				if ( bqp is LevelPrerequisite ) {
					levelPrereq = ( LevelPrerequisite ) bqp;
				}
			}
			return levelPrereq != null ? levelPrereq.CharLevelId : 0;
		}

		public Quest FindAcceptedQuest(string questKey)
		{
			return FindAcceptedQuest(questKey, false);
		}

		public Quest FindAcceptedQuest(string questKey, bool ignoreCase)
		{
			if (string.IsNullOrEmpty(questKey))
				return null;

			if (ignoreCase)
			{
				return activeQuests.FirstOrDefault(q=>q.QuestKey.Equals(questKey, StringComparison.OrdinalIgnoreCase));
			}
			else
			{
				// quest keys should be comparing exactly - there is no normal forms 
				return activeQuests.FirstOrDefault(q=>q.QuestKey.Equals(questKey));
			}
		}

		public Quest FindQuestByRAChapter(String chapterKey)
		{
			if (String.IsNullOrEmpty(chapterKey))
				return null;

			for (int i = 0; i < allQuests.Count; i++)
			{
				Quest q = allQuests[i];
				if ( q.UnlockableRAChapterKey != null && q.UnlockableRAChapterKey.Equals( chapterKey ) ) {
					return q;
				}
			}
			return null;
		} 

		public void UpdateQuestVariables(string variableKey, string value)
		{
			if (string.IsNullOrEmpty(variableKey))
				return;

			foreach (var q in activeQuests)
			{
				if (!q.IsCompleted)
				{
					q.UpdateVariable(variableKey, value);
				}
			}
		}

		// Method to receive an event and have all quests update if relevant to them based on their task
		// Fires off a UserVariableUpdate request for game consistency IF and ONLY IF any quest has actually changed
		// with this event.
		// Returns: true if any quest was processed by this event and changed
		public bool ProcessEvent(QuestEvent qe)
		{
			bool hasProcessed = false;
			foreach (Quest q in activeQuests)
			{
				if (!q.IsCompleted)
				{
					// Each quest will return a QER for me, this is not reused across contexts.
					var qer = new QuestEventResult();
					q.ProcessEvent(qe, qer);

					// |= does not short-circuit, so every incomplete quest processes the event
					// even after one has changed.
					hasProcessed |= PostProcessEventForQuest(q, qe, qer);
				}
			}

			return hasProcessed;
		}

		bool PostProcessEventForQuest(Quest q, QuestEvent qe, QuestEventResult qer)
		{
			if (!qer.dirty)
				return false;

			// Empty prost event types are the only ones allowed to NOT set this, and should be expanded if possible so they set this in order to send off user data for
			// a restore point
			if (qe.Type != "GraphComplete" && q.ToShowStatus == Quest.UpdateStatus.None)
				q.ToShowStatus = Quest.UpdateStatus.Updated;

			// maintain the old functional behaviour for now. (to review what should be assigned / not assigned to to server)
			// but just call this simpler logic to do so:
			UpdateQuest(q);

			return true;
		}

	    public void GoToNextMainQuest(Action<bool> callback = null)
	    {
			// This blocks a second request while one is in flight. The flag clears only when the
			// start callback runs.
			if (WaitingForMainQuest)
				return;

			WaitingForMainQuest = true;

			Action<bool, Quest> finished = (questStarted, quest) => {
				WaitingForMainQuest = false;
				if (callback != null)
					callback(questStarted);
			};

	        TAExtensionRequestUtility.GetNextMainQuest(smartFox, q => {
				if (q == null)
				{
					Debug.LogError("No main quest found, this should never happen");
					return;
				}

				// checkIfValid is false, so a main quest starts even when all side quest slots are
				// full.
				StartQuestAsync(q.QuestKey, success => finished(success, q), false);

				// The episode panels are queued right after the start request is sent, without
				// waiting for the quest to start.
				if (q.IsEndEpisodeQuest)
				{
					var nextEpisode = NextEpisode;
					if (!nextEpisode.IsActive)
					{
						var teaserPanel = UIGamePanelManager.Instance.AddToShowStack<UIEpisodeTeaserPanel>();
						teaserPanel.Populate(NextEpisode);

						// Offer a character quest because we aren't going to show anything else right now
						OfferCharacterSidequest(false);
					}
					else if (!PermissionManager.Instance.HasEpisode(nextEpisode.Code))
					{
						UIGamePanelManager.Instance.AddToShowStack<UIEpisodePaywallPanel>();
					}
					else
					{
						var episodePanel = UIGamePanelManager.Instance.AddToShowStack<UIEpisodeTransitionPanel>();
						episodePanel.Populate(nextEpisode);
					}
				}
			});
	    }

		public void OfferCharacterSidequest(bool delayed)
		{
			if (delayed)
			{
				// Only one scheduled offer can be pending at a time. An immediate offer is never
				// blocked this way.
				if (!isCharacterSidequestOfferScheduled)
				{
					StartCoroutine( ScheduleCharacterSidequestOfferCoroutine() );
				}
			}
			else
			{
				StartCoroutine( OfferCharacterSidequestAsapCoroutine() );
			}
		}

		public IEnumerable<Quest> FindActiveSidequests()
		{
			return activeQuests.FindAll( q => q.QuestType == QuestType.SIDE );
		}

		private bool HasActiveSidequests
	    {
		    get
		    {
			    return activeQuests.FindAll(q => q.QuestType == QuestType.SIDE).Count > 0;
		    }
	    }

	    public bool HasActiveQuests
	    {
		    get
		    {
			    return activeQuests.Count > 0;
		    }
	    }

		public bool IsSideQuestSlotAvailable
		{
			get {
				// At most MaxSidequests (3) active side quests count as having a free slot.
				return activeQuests.FindAll( q => q.QuestType == QuestType.SIDE ).Count < MaxSidequests;
			}
		}

		public bool HasSideQuest
		{
			get {
				return activeQuests.FindAll(q => q.QuestType == QuestType.SIDE ).Count > 0;
			}
		}

		public bool HasSideQuestMission
		{
			get {
				return activeQuests.FindAll(q => q.QuestType == QuestType.SIDE && q.questSubtype == Quest.QuestSubtype.Mission).Count > 0;
			}
		}

		private IEnumerator OfferCharacterSidequestAsapCoroutine()
		{
			bool canOffer = false;
			while (!canOffer)
			{
				canOffer = CanOfferCharacterSidequest(false);
				if (canOffer)
				{
					// NOTE: UI stuff must be executed in its own "thread", or the tween animations won't update.
					OfferNextSidequest();
					// Clearing the flag also ends a scheduled coroutine that is still in its first
					// wait. Otherwise both would offer.
					isCharacterSidequestOfferScheduled = false;
				}
				else
				{
					// This polls every 5 seconds with no limit until an offer is allowed.
					yield return new WaitForSeconds(5f);
				}
			}
		}

		private IEnumerator ScheduleCharacterSidequestOfferCoroutine()
		{
			isCharacterSidequestOfferScheduled = true;
			// The first check comes 60 to 90 seconds after scheduling, then every 10 seconds while
			// it is still scheduled.
			yield return new WaitForSeconds(UnityEngine.Random.Range(MinSidequestPollTime, MaxSidequestPollTime));
			while (isCharacterSidequestOfferScheduled)
			{
				if (CanOfferCharacterSidequest(true))
				{
					OfferNextSidequest();
					isCharacterSidequestOfferScheduled = false;
				}
				else
				{
					yield return new WaitForSeconds(10f);
				}
			}
		}

		private bool CanOfferCharacterSidequest(bool scheduled)
		{
			// Scheduled offers are only shown in the towns
			if ( scheduled ) {
				// Scheduled offers appear only in these three rooms. Immediate offers appear in
				// any room.
				if ( GameCore.Instance.CurrentRoom != "NML_Town" &&
					GameCore.Instance.CurrentRoom != "FL_TopDeck"  &&
					GameCore.Instance.CurrentRoom != "NML_BusinessDistrict" )
				{
					return false;
				}
			}

			if (TransitionManager.IsTransitioning)
			{
				return false;
			}

			// Any active side quest blocks the offer, so offers happen only with no side quests at
			// all. The slot check can only fail when the first check already has.
			if (HasActiveSidequests || !IsSideQuestSlotAvailable)
			{
				return false;
			}

			// An offer waits while the panel manager is missing, a panel is open or a dialog is
			// showing.
			if (!UIGamePanelManager.Instance || UIGamePanelManager.Instance.IsPanelShowing() || UIGamePanelManager.Instance.TheHUD.UICommunicator.IsDialogShowing)
			{
				return false;
			}

			return true;
		}

		private void OfferNextSidequest()
		{
			TAExtensionRequestUtility.GetNextSideQuest(smartFox, q => {
				if (q == null)
					return;

				// Only offer side quests, not missions
				if (q.questSubtype != Quest.QuestSubtype.Character)
					return;

				// Check the prerequiste conditions of the quest match before offering
				if ( !ConditionManager.Instance.CheckConditions( q.PrerequisiteConditions ) )
				{
					return;
				}

				Debug.Log ("Next sidequest = " + q.key);

				string dialogGraphKey = string.Empty;

				QuestTask task = q.FindTask(q.FirstTaskKey);
				if (task != null && task.initDialogue != null)
				{
					dialogGraphKey = task.initDialogue.graphKey;
				}

				ExecutionGraph offerDialogue = CreateGiveQuestDialogue(q.GiverKey, q.GiverText, q.key, dialogGraphKey);

				UIGamePanelManager.Instance.TheHUD.UICommunicator.SaySomething(q.GiverKey, offerDialogue);
			});
		}

		public void DEBUG_GetCharacterSideQuest()
		{
			OfferNextSidequest();
		}

		public bool ValidateQuestToStart(string questKey, bool checkIfValid)
		{
			// The slot limit applies only when checkIfValid is set. The accepted check below
			// always applies.
			if (checkIfValid && !IsSideQuestSlotAvailable)
			{
				Debug.LogError ("[QUEST] Can't start quest " + questKey + ", player has MaxSideQuests");
				return false;
			}

			if (string.IsNullOrEmpty (questKey)) {
				Debug.LogError ("[QUEST] Can't start quest, null or empty quest key");
				return false;
			}

			if (!string.IsNullOrEmpty (questKey)) {
				var quest = GetQuest (questKey);
				// This looks in allQuests, so a quest that is known but not yet accepted can still
				// start.
				if (quest != null && quest.IsAccepted) {
					Debug.LogError ("[QUEST] Can't start quest " + questKey + ", player already has it");
					return false;
				}
			}

			return true;
		}

		public void StartQuest(string questKey, bool checkIfValid = false)
		{
			Debug.Log("[QUEST] Attempting to start quest " + questKey);

			if (!ValidateQuestToStart(questKey, checkIfValid))
			{
				return;
			}

			StartCoroutine( StartQuestCoroutine( questKey ) );
		}

		public void StartQuestAsync(string questKey, Action<bool> onComplete, bool checkIfValid = false)
		{			
			Debug.Log("[QUEST] Attempting to start quest async " + questKey);

			if (!ValidateQuestToStart(questKey, checkIfValid))
			{
				if (onComplete != null)
					onComplete(false);
				return;
			}

			StartCoroutine( StartQuestCoroutine( questKey, onComplete ) );
		}

		IEnumerator StartQuestCoroutine( string questKey, Action<bool> onComplete = null)
		{
			// Transaction elements added while the quest starts are grouped under this name until
			// End.
			Singleton<RequestManager>.Instance.UserTransactionStack.Start( GameCore.Instance.SmartFox, "InitNewQuest" );

			SafeCoroutine subroutine = Instance.StartSafeCoroutine(StartQuestSubCoroutine(questKey));

			// Gate this coroutine on subcoroutine.
			yield return subroutine.coroutine;

			Singleton<RequestManager>.Instance.UserTransactionStack.End( "InitNewQuest" );

			if (onComplete != null)
			{
				try
				{
					// An exception thrown by the caller's callback is logged so it does not break
					// this coroutine.
					onComplete(true);
				}
				catch (Exception e)
				{
					Debug.LogException(e, this);
				}
			}
		}

		IEnumerator StartQuestSubCoroutine( string questKey )
		{
			Quest quest = null;
			bool isBusy = true;

			TAExtensionRequestUtility.GetQuest(smartFox, questKey, q => {
				quest = q;
				isBusy = false;
			});

			while (isBusy)
				yield return null;

			if (quest == null)
			{
				Debug.LogError("[QUEST] Can't start quest " + questKey + ", could not retrieve from server");
				yield break;
			}

			//persist
			isBusy = true;

			// The element is queued only after its apply callback has returned the updated quest.
			// That quest, not the one from the server, is what starts locally.
			StartUserQuestElement sendingEl = new StartUserQuestElement( (Quest q) =>
				{
					quest = q;
					isBusy = false;
					return true; // We could handle errors like the server rejecting this somehow, otherwise all's ok in the world.
				} );
			
			sendingEl.Apply(quest);

			while (isBusy)
				yield return null;

			Singleton<RequestManager>.Instance.UserTransactionStack.Add( smartFox,  sendingEl );

			// Additive loading of the quest specific objects
			if ( ExplorableRoomLogic.instance != null ) {
				
				isBusy = true;
				ExplorableRoomLogic.instance.LoadQuestPropsAsync( quest.QuestKey, () =>
					{
						isBusy = false;
					});

				while (isBusy) {
					yield return null;
				}
			}


			yield return StartCoroutine(StartQuestLocallyCoroutine(quest));
		}

		IEnumerator StartQuestSubCoroutine( Quest quest )
		{
			// Some of this method copied from above, consider refactoring this into one method

			bool isBusy = true;

			isBusy = true;

			StartUserQuestElement sendingEl = new StartUserQuestElement( (Quest q) =>
				{
					quest = q;
					isBusy = false;
					return true; // We could handle errors like the server rejecting this somehow, otherwise all's ok in the world.
				} );

			sendingEl.Apply(quest);

			while (isBusy)
				yield return null;

			Singleton<RequestManager>.Instance.UserTransactionStack.Add( smartFox,  sendingEl );

			yield return StartCoroutine(StartQuestLocallyCoroutine(quest));

			// Additive loading of the quest specific objects
			if ( ExplorableRoomLogic.instance != null ) {

				isBusy = true;
				ExplorableRoomLogic.instance.LoadQuestPropsAsync( quest.QuestKey, () =>
					{
						isBusy = false;
					});

				while (isBusy) {
					yield return null;
				}
			}	
		}


		// When this method has been used in a UCE it will not send itself to the server, it will require the specific UCE to do so
		public UpdateUserQuestElement CreateUpdateQuestTransactionElement()
		{
			// Queuing this element does not send it. The caller's transaction has to send it, and
			// the quest's dirty flag clears only when the element callback runs.
			UpdateUserQuestElement uqsanel = new UpdateUserQuestElement(
				(UserQuest uq) => {
					uq.quest.IsDirty = false;
					return true;
				}
			);

			return uqsanel;
		}

		// Notify the server that the quest has been updated.
		// Everything is assumed to be correct / no need to check any sort of data being sent - sanitize before it is called.
		public void UpdateQuest(Quest quest)
		{
			UpdateUserQuestElement uqsanel = CreateUpdateQuestTransactionElement();
			UserQuest uq = new UserQuest(quest);

			// When Apply returns false, nothing is queued for the server.
			if (!uqsanel.Apply(uq)) return;

			Singleton<RequestManager>.Instance.UserTransactionStack.Add( smartFox,  uqsanel );
		}

		IEnumerator StartQuestLocallyCoroutine(Quest quest)
		{
			if (quest == null)
				yield break;


			bool isBusy = false;
			isBusy = true;
			quest.InitAsync(()=>{isBusy = false;});
			while (isBusy)
				yield return null;

			// A quest that is already handed in goes into allQuests but not into activeQuests, and
			// onQuestStart is not raised for it.
			if (!quest.IsHandedIn)
			{
				activeQuests.Add(quest);
				Debug.Log("Active Quest: " + quest.QuestKey);
				if (quest.CurrentTask != null)
				{
					Debug.Log("        Task: " + quest.CurrentTask.name);
				}
				if (onQuestStart != null)
				{
					onQuestStart.Invoke(quest);
				}
			}

			allQuests.Add(quest);

			// Setup the quest to be seen immediately, this show it automatically even if for some reason it doesn't
			// have a giver dialog
			quest.ToShowStatus = Quest.UpdateStatus.NewQuest;

			// If the player granted themselves a sidequest, set it to seen on the server
			if ( quest.QuestType == QuestType.SIDE ) {
				// Only side quests send their status straight away. Other types send theirs on
				// their next update.
				UpdateQuest(quest);
			}

			isBusy = true;
			// Every active quest is rechecked, not only the new one, before the start counts as
			// finished.
			CheckQuestsAsync(()=>{isBusy = false;});
			while (isBusy)
				yield return null;

		}

		public void DEBUG_SaveUser(string prefix, Action<bool> callback = null)
		{
			var q = new TADebugCopyUserER(GameCore.Instance.SmartFox, callback);
			q.InitializeData(true, prefix); // setup
			q.Send(null); // self response, no handler needed here.
		}

		public void DEBUG_LoadUser(string prefix, Action<bool> callback = null)
		{
			var q = new TADebugCopyUserER(GameCore.Instance.SmartFox, callback);
			q.InitializeData(false, prefix); // setup
			q.Send(null); // self response, no handler needed here.
		}


		public delegate void OnQuestStarted(Quest quest);

		public delegate void OnQuestDropped(Quest quest);

		public delegate void OnQuestHandin(Quest quest);

		public delegate void OnQuestTaskStarted(Quest quest, QuestTask task);

		public delegate void OnQuestTaskCompleted(Quest quest, QuestTask task);

		#endregion
		#endregion
	} 
}
