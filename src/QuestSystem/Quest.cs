/*
 * Holds one quest's shared definition and the current user's progress, and drives that progress at
 * runtime. FromDefinitionSFSObject fills tasks, variables, dialogue graphs, rewards, prerequisites
 * and conditions from a server object with embedded XML, and FromUserSFSObject must run after it
 * because saved tasks and conditions are matched by key against what the definition loaded. Events
 * arrive through ProcessEvent, which updates variables, feeds the current task and advances to the
 * next task, and for SIDE quests re-checks conditions. Task changes, initialisation and hand-in
 * run as coroutines hosted on QuestManager. HandIn grants rewards and runs completion commands
 * inside a "HandIn" transaction before moving on to the next quest.
 */
using UnityEngine;
using System.Collections;
using ExeQ;
using System.Collections.Generic;
using Bundles;
using Sfs2X.Entities.Data;
using System.Linq;
using Xml;
using System;
using Sfs2X.Util;
using Requests;

namespace QuestSystem
{
	/// <summary>
	/// Under Unity serialization only the public fields and the [SerializeField] savedIdent
	/// persist; the auto-properties and the [NonSerialized] status and current task key do not,
	/// which is why Ident is rebuilt from savedIdent on demand.
	/// </summary>
	[System.Serializable]
	public class Quest
	{
		/// <summary>
		/// The numeric order matters: IsAccepted, IsCompleted and IsHandedIn compare with &gt;=, so
		/// each later value implies the earlier states, and reordering the members would change all
		/// three.
		/// </summary>
		public enum QuestStatus
		{
			N = 0,
			S = 1,
			C = 2,
			H = 3
		}
	
		/// <summary>
		/// Kept in toShowStatus and saved by name under "showStatus"; within this class only
		/// Completed and NewTask are assigned directly, and the other values arrive through the
		/// ToShowStatus setter or from loaded user data.
		/// </summary>
		public enum UpdateStatus
		{
			None,
			Updated,
			Completed,
			NewTask,
			NewQuest
		}
		
		/// <summary>
		/// Names the entry in Variables that holds an integer episode code as text; Lock writes it
		/// and CheckIsLocked parses it.
		/// </summary>
		private const string LockedQuestVarName = "LockedState";
		
		/// <summary>
		/// These attribute and node names are shared by the writers (ToDefinitionXML,
		/// ToUserDetails) and the readers (FromDefinitionSFSObject, FromUserSFSObject), so a rename
		/// on one side breaks loading of data written by the other.
		/// </summary>
		private const string QuestDefinitionNodeName = "defn";

		/// <summary>
		/// Used as the key for QuestType when ToDefinitionSFSObject writes the server object.
		/// </summary>
		private const string SideQuestTypeAttrName = "questType";
		private const string FirstTaskKeyAttrName = "first";

		private const string DescriptionTextNodeName = "desc";
		private const string InitialTextNodeName = "init";
		private const string CompleteTextNodeName = "complete";
		private const string GiverTextNodeName = "giverText";
		private const string QuestionTextNodeName = "questionText";

		private const string GiverKeyAttrName = "giver";
		private const string IsActiveAttrName = "isActive";
		private const string PriorityAttrName = "priority";

		private const string OnStartCommandsTextNodeName = "onStart";
		private const string OnCompleteCommandsTextNodeName = "onComplete";

		private const string UnlockRAChapterAttrName = "raChapter";

		private const string VariableNodeName = "var";
		private const string KeyAttrName = "key";
		private const string ValueAttrName = "value";
		private const string EpisodeReqAttrName = "episodeCode";
		
		private const string SideQuestShowOnJobBoardAttrName = "showOnJobBoard";
		
		private const string PrerequisiteConditionsNodeName = "prerequisiteConditions";
		
        /// <summary>
        /// Create*BundleKey sets the subtype to exactly one of these prefixes, while Is*BundleKey
        /// only tests the start, so any subtype beginning with the prefix also matches.
        /// </summary>
        private const string IconBundleKeySubtypePrefix = "ICN";
        private const string PopupBundleKeySubtypePrefix = "POP";
        /// <summary>
        /// Stored as its integer in definition XML; 0 (None) is omitted on write and is also the
        /// value used on read when the attribute is missing or not a number.
        /// </summary>
        public enum SideQuestJobBoardLocation { None = 0, NML_Printshop = 1, NML_RacingPit = 2, FL_TopDeck = 3, FL_BelowDeck = 4 }
		
		/// <summary>
		/// A null key or an empty subtype gives false rather than throwing; the prefix test is
		/// ordinal and case-sensitive, so subtype "ICN" matches and "icn" does not.
		/// </summary>
		public static bool IsIconBundleKey( BundleKey key )
		{
			if ( key == null || string.IsNullOrEmpty( key.Subtype ) )
			{
				return false;
			}
			return key.Subtype.StartsWith( IconBundleKeySubtypePrefix, StringComparison.Ordinal );
		}
		
		public static bool IsPopupBundleKey( BundleKey key )
		{
			if ( key == null || string.IsNullOrEmpty( key.Subtype ) )
			{
				return false;
			}
			return key.Subtype.StartsWith( PopupBundleKeySubtypePrefix, StringComparison.Ordinal );
		}
		
		/// <summary>
		/// Returns null for a null or empty quest key, so callers must check the result before
		/// using it.
		/// </summary>
		public static BundleKey CreateIconBundleKey( string questKey )
		{
			if ( string.IsNullOrEmpty( questKey ) )
			{
				return null;
			}
			return new BundleKey( BundleType.Quest, questKey, IconBundleKeySubtypePrefix );
		}
		
		public static BundleKey CreatePopupBundleKey( string questKey )
		{
			if ( string.IsNullOrEmpty( questKey ) )
			{
				return null;
			}
			return new BundleKey( BundleType.Quest, questKey, PopupBundleKeySubtypePrefix );
		}
		
		public string name;
		public string key;
		/// <summary>
		/// Hex text of the ident in Guid "N" format (32 digits, no hyphens); _ident is a
		/// non-serialized cache that Ident rebuilds from it.
		/// </summary>
		[SerializeField] private string savedIdent = string.Empty;
		[NonSerialized] private Guid _ident = Guid.Empty;
		public string Description { get; private set; }
		public QuestType QuestType { get; private set; }
		public bool IsActive { get; set; }
		
		/// <summary>
		/// Each flag is set only at the end of its loader and only when that loader found XML to
		/// read.
		/// </summary>
		public bool defnLoaded = false;
		public bool userDataLoaded = false;
		public string roomKey;
		
		/// <summary>
		/// Definition tasks in document order; userTasks holds the subset the user has started, in
		/// the order they were started.
		/// </summary>
		public List<QuestTask> tasks = new List<QuestTask>(0);
		
		public enum QuestSubtype
		{
			Character = 0,
			Mission = 1
		}
		
		/// <summary>
		/// Mission is also the value FromDefinitionSFSObject uses when SUBTYPE is missing.
		/// </summary>
		public QuestSubtype questSubtype = QuestSubtype.Mission;
		
		public List<BaseQuestPrerequisite> prerequisites = new List<BaseQuestPrerequisite>(0);
		public List<QuestCondition> conditions = new List<QuestCondition>(0);
		
		public string QuestKey { get { return key; } }
		public string IdentString { get { return savedIdent; } }
		/// <summary>
		/// Parses savedIdent lazily after deserialization. If parsing throws, it falls back to
		/// Guid.Empty and overwrites savedIdent with that value's "N" text, so later reads parse
		/// without error.
		/// </summary>
		public Guid Ident 
		{ 
			get 
			{
				if (_ident == Guid.Empty && !string.IsNullOrEmpty(savedIdent))
				{
					try
					{
						_ident = new Guid(savedIdent);
					}
					catch
					{
						_ident = Guid.Empty;
						savedIdent = _ident.ToString("N");
					}
				}
				return _ident;
			} 
		}
		
		public string UnlockableRAChapterKey { get; set; }
        public bool IsDirty;
        public bool IsSaving { get; set; }
		
		public List<QuestRoomData> questRooms = new List<QuestRoomData>();
		public SideQuestJobBoardLocation SideQuestShowOnJobBoard;

		public string FirstTaskKey { get; set; }
		/// <summary>
		/// Null means either not started yet or past the last task; MoveToNextTaskSubCoroutine
		/// tells the two apart with IsCompleted.
		/// </summary>
		[NonSerialized()]
		private string _currentTaskKey; //current task in progress
		[NonSerialized()]
		QuestStatus _status;

		/// <summary>
		/// True for a quest that has no tasks and is not completed yet; CheckQuestAsync will not
		/// try to advance such a quest.
		/// </summary>
		public bool IsEndEpisodeQuest { get { return !IsCompleted && tasks.Count == 0; } }
		
		public List<QuestTask> userTasks = new List<QuestTask>(0);
		private UpdateStatus toShowStatus;

		/// <summary>
		/// Values are kept as text; ProcessSpecialEvents may treat them as integers, and user data
		/// overwrites defaults from the definition.
		/// </summary>
		public Dictionary<string, string> Variables = new Dictionary<string, string>(0);//variables for conditions on character quests
		/// <summary>
		/// Outer key is the NPC key. The inner key is that same NPC key for ordinary graphs, or the
		/// graph name for graphs whose name starts with "ITM_"; FindNPCDialogue and
		/// FindNPCItemDialogue rely on this layout.
		/// </summary>
		public Dictionary<string, Dictionary<string, ExecutionGraph>> npcDialogue = new Dictionary<string, Dictionary<string, ExecutionGraph>>(0);
		public Dictionary<string, ExecutionGraph> allDialogue = new Dictionary<string, ExecutionGraph>(0);
        public string GiverKey { get; set; }
		public string InitialText { get; set; }
		public string CompleteText { get; set; }
		public string GiverText { get; set; }
		public string QuestionText { get; set; }
		public bool Priority { get; set; }
		public string OnCompleteCommands { get; set; }
		public string OnStartCommands { get; set; }
		public EpisodeCode EpisodeReq;
		public string PrerequisiteConditions { get; set; }
		public Item.Package rewards;

		/// <summary>
		/// Filled from the CharLevelId of the LevelPrerequisite entries; when there are several,
		/// the last one loaded wins.
		/// </summary>
		public int level;
		
		/// <summary>
		/// Each new quest gets a fresh Guid, and savedIdent is written at once so the two stay in
		/// step.
		/// </summary>
		public Quest()
		{
			_ident = Guid.NewGuid();
			savedIdent = _ident.ToString("N");
		}

		public Quest( QuestType type ) : this()
		{
			QuestType = type;
		}
		
		/// <summary>
		/// Resolved on every access by a linear search through FindTask; null when no key is set or
		/// no task has that key.
		/// </summary>
		public QuestTask CurrentTask
		{
			get
			{
				if (_currentTaskKey != null)
				{
					return FindTask(_currentTaskKey);
				}
				return null;
			}
		}
		
		public QuestStatus UserStatus { get { return _status; } }
		
		public void AddTask( QuestTask questTask )
		{
			tasks.Add( questTask );
		}
		
		/// <summary>
		/// Graphs named "ITM_..." are indexed only under npcDialogue by their name. Other graphs go
		/// into allDialogue by graphKey and into npcDialogue under the NPC key itself.
		/// Dictionary.Add throws on duplicates, so a second non-ITM graph for the same NPC, or a
		/// repeated graphKey, raises ArgumentException.
		/// </summary>
		public void AddDialogue( ExecutionGraph graph )
		{
			string key = graph.name;
			if (!key.StartsWith("ITM_"))
			{
				allDialogue.Add( graph.graphKey, graph );
			}
			
			if ( !string.IsNullOrEmpty( graph.npcKey ) )
			{
				if (!key.StartsWith("ITM_"))
				{
					key = graph.npcKey;
				}
				if ( npcDialogue.ContainsKey( graph.npcKey ) )
				{
					npcDialogue[graph.npcKey].Add( key, graph );
				}
				else
				{
					npcDialogue.Add( graph.npcKey , new Dictionary<string, ExecutionGraph>(){ { key, graph } } );
				}
			}
		}
		
		/// <summary>
		/// Parses one assignment per line in the form key = "value"; for example door = "open"
		/// stores "open" under "door". A value without quotes is logged but still stored unchanged.
		/// A line with no '=' makes IndexOf return -1, so Substring throws, and a repeated key
		/// throws from Add. Null or blank input is ignored.
		/// </summary>
		public void InitVars(string vars)
		{
			if (vars == null || vars.Trim().Equals(string.Empty))
			{
				return;
			}
			
			string[] quests = StringUtil.SplitStringByNewlines(vars);
            foreach ( string q in quests )
            {
				if (q.Trim().Equals(string.Empty))
					continue;
					
            	int equalIndex = q.IndexOf("=");
            	string variableKey = q.Substring(0, equalIndex).Trim();
            	string value = q.Substring(equalIndex+1, q.Length-equalIndex-1).Trim();
				
            	if (value.StartsWith("\"") && value.EndsWith("\""))
            	{
            		value = value.Substring(1, value.Length-2);
            	}
            	else
            	{
            		Debug.LogError("Default value must be a string: " + value);
            	}

				Variables.Add(variableKey, value);
            }
		}
	
		/// <summary>
		/// Builds the "progress" node that FromUserSFSObject later reads back from DETAILS, using
		/// the same curTask, showStatus and variable names; it contains started tasks, every
		/// dialogue graph's state, all variables and the condition states.
		/// </summary>
		public XMLNode ToUserDetails()
		{
			XMLNode xmlNode = new XMLNode("progress");
			xmlNode.SetAttribute("curTask", _currentTaskKey);
			xmlNode.SetAttribute("showStatus", toShowStatus.ToString());
			
			foreach (QuestTask u in userTasks)
			{
				XMLNode task = u.ToUserXML();
				xmlNode.AddNode(task);
			}
			
			foreach (var de in allDialogue)
			{
				XMLNode cNode = de.Value.ToUserXML();
				xmlNode.AddNode(cNode);
			}
			
			foreach ( KeyValuePair<string, string> kvp in Variables )
			{
				XMLNode varNode = new XMLNode( VariableNodeName );
				varNode.SetAttribute( KeyAttrName, kvp.Key );
				varNode.SetAttribute( ValueAttrName, kvp.Value );
				xmlNode.AddNode( varNode );
			}
			
			foreach (QuestCondition c in conditions)
			{
				xmlNode.AddNode(c.ToUserXML());
			}
			
			return xmlNode;
		}
		
		/// <summary>
		/// Empty strings and default values are left out, so the reader gets null or empty for
		/// them. IsActive and Priority are written here as bool text, but FromDefinitionSFSObject
		/// takes those two from the SFS object instead.
		/// </summary>
		public string ToDefinitionXML()
		{
			XMLNode node = new XMLNode( QuestDefinitionNodeName );

			node.SetAttribute(IsActiveAttrName, IsActive.ToString());
			node.SetAttribute(PriorityAttrName, Priority.ToString());
			// A location of 0 is omitted; the reader's TryParse falls back to 0, so None
			// round-trips.
			int defaultSideQuestLoc = (int)SideQuestShowOnJobBoard;
			if ( defaultSideQuestLoc != 0 )
			{
				node.SetAttribute( SideQuestShowOnJobBoardAttrName, defaultSideQuestLoc.ToString() );
			}
			// Written as an integer; the reader treats a missing value as EpisodeCode.None.
			if ((int)EpisodeReq != 0)
			{
				node.SetAttribute( EpisodeReqAttrName, ((int)EpisodeReq).ToString() );
			}
			
			if ( !string.IsNullOrEmpty( FirstTaskKey ) )
			{
				node.SetAttribute( FirstTaskKeyAttrName, FirstTaskKey );
			}
			
			if ( !string.IsNullOrEmpty( Description ) )
			{
				node.AddTextNode( DescriptionTextNodeName, Description );
			}
			if ( !string.IsNullOrEmpty( CompleteText ) )
			{
				node.AddTextNode( CompleteTextNodeName, CompleteText );
			}
			if ( !string.IsNullOrEmpty( InitialText ) )
			{
				node.AddTextNode( InitialTextNodeName, InitialText );
			}
			if (!string.IsNullOrEmpty(GiverText))
			{
				node.AddTextNode( GiverTextNodeName, GiverText );
			}
			if (!string.IsNullOrEmpty(QuestionText))
			{
				node.AddTextNode(QuestionTextNodeName, QuestionText);
			}
			if (!string.IsNullOrEmpty(GiverKey))
			{
				node.SetAttribute( GiverKeyAttrName, GiverKey );
			}
			if ( !string.IsNullOrEmpty( OnStartCommands ) )
			{
				node.AddTextNode( OnStartCommandsTextNodeName, OnStartCommands );
			}
			if ( !string.IsNullOrEmpty( OnCompleteCommands ) )
			{
				node.AddTextNode( OnCompleteCommandsTextNodeName, OnCompleteCommands );
			}
			if ( !string.IsNullOrEmpty( UnlockableRAChapterKey ) )
			{
				node.SetAttribute( UnlockRAChapterAttrName, UnlockableRAChapterKey );
			}
			if (!string.IsNullOrEmpty(PrerequisiteConditions))
			{
				node.AddTextNode(PrerequisiteConditionsNodeName, PrerequisiteConditions);
			}
			
			foreach ( KeyValuePair<string, string> kvp in Variables )
			{
				XMLNode varNode = new XMLNode( VariableNodeName );
				varNode.SetAttribute( KeyAttrName, kvp.Key );
				varNode.SetAttribute( ValueAttrName, kvp.Value );
				node.AddNode( varNode );
			}
			
			foreach (QuestTask q in tasks)
			{
				node.AddNode(q.ToXML());
			}
			
			foreach (var p in allDialogue)
			{
				node.AddNode(p.Value.ToXML());
			}
			
			// Graphs added through AddDialogue with an "ITM_" name are not in allDialogue, so this
			// loop is where they get written.
			foreach (var p in npcDialogue)
			{
				foreach (var pp in p.Value)
				{
					if (pp.Value.name.StartsWith("ITM_"))
					{
						node.AddNode(pp.Value.ToXML());
					}
				}
			}
			
			node.AddNode(rewards.ToXml());
			
			foreach (BaseQuestPrerequisite session in prerequisites)
			{
				node.AddNode(session.ToDefinitionXML());
			}
			
			foreach (QuestCondition session in conditions)
			{
				node.AddNode(session.ToXML());
			}
		
			return node.ToString();
		}
		
		/// <summary>
		/// Requires the definition to be loaded first, because tasks and conditions are found by
		/// key in the definition's lists. Unknown task keys are skipped silently and unknown
		/// condition keys are logged. Saved variables replace definition defaults and add new keys.
		/// Dialogue state goes to the graphs in QuestManager.allActiveDialogues, not this quest's
		/// own dictionaries.
		/// </summary>
		public void FromUserSFSObject(ISFSObject sfsQuest)
		{
			_status = StringUtil.ParseEnum<QuestStatus>( sfsQuest.GetUtfString("STATUS") );
			string userDetails = sfsQuest.GetUtfStringOrArray( "DETAILS" );
			// With empty DETAILS only the status is applied, and userDataLoaded stays false.
			XMLNode details = string.IsNullOrEmpty( userDetails ) ? null : XMLNodeHandler.convert( userDetails );
			
			if ( details != null )
			{
				_currentTaskKey = details.GetString("curTask");
				UpdateStatus loadedStatus;
				if ( details.TryGetEnumAttributeValue( "showStatus", out loadedStatus ) )
				{
					toShowStatus = loadedStatus;
				}
				
				foreach(XMLNode varData in details.GetNodesOfType( VariableNodeName ))
				{
					Variables[varData.GetString( KeyAttrName )] = varData.GetString( ValueAttrName );
				}

				// userTasks is rebuilt in saved order from the definition's task objects, so the
				// two lists share the same instances.
				userTasks.Clear();
				foreach (XMLNode n in details.GetNodesOfType("task"))
				{
					QuestTask t = FindTask(n.GetString( KeyAttrName ));
					if (t != null)
					{
						t.FromUserXML(n);
						userTasks.Add(t);
					}
				}
				
				foreach (XMLNode n in details.GetNodesOfType("exeq"))
				{
					ExecutionGraph p;
					string key = n.GetString(KeyAttrName);
					
					if (QuestManager.Instance.allActiveDialogues.TryGetValue(key, out p))
					{
						p.FromUserXML(n);
					}
				}
				
				// Condition state is restored only while the status is below H.
				if (!IsHandedIn)
				{
					foreach (XMLNode conditionNode in details.GetNodesOfType(QuestCondition.NodeName))
					{
						string key = conditionNode.GetString( KeyAttrName );
						QuestCondition qc = conditions.FirstOrDefault(c => c.key == key);
						
						if (qc != null)
						{
							qc.FromUserXML(conditionNode);
						}
						else
						{
							Debug.LogError("Trying to set condition: " + key + " where none exists");
						}
					}
				}
				
				userDataLoaded = true;
			}
		}
        
        // All aspect of a quest that are not user specific (dose not iclude visited or complete)
        public SFSObject ToDefinitionSFSObject()
        {
            // Definition-only data for the server; user progress is not included.
            SFSObject sfsObjectquest = new SFSObject();
            sfsObjectquest.PutUtfString( "questKey", QuestKey );
            sfsObjectquest.PutUtfString( SideQuestTypeAttrName, QuestType.ToString() );
            sfsObjectquest.PutUtfString( "questSubtype", questSubtype.ToString() );
            sfsObjectquest.PutUtfString( "name", name );
			sfsObjectquest.PutBool(IsActiveAttrName, IsActive);
			sfsObjectquest.PutBool(PriorityAttrName, Priority);
			// Written here as the enum name, while the definition XML stores it as an integer.
			sfsObjectquest.PutUtfString(EpisodeReqAttrName, EpisodeReq.ToString());
            
            //Prerequisite quests
			if ( prerequisites != null && prerequisites.Count > 0 )
			{
                SFSArray prerequisiteQuests = new SFSArray();
                SFSArray prerequisiteLevels = new SFSArray();
                SFSArray prerequisiteItems = new SFSArray();
                foreach ( BaseQuestPrerequisite prerequisite in prerequisites )
                {
                    if ( prerequisite is QuestPrerequisite )
                    {
                        prerequisiteQuests.AddSFSObject( prerequisite.ToDefinitionSFSObject() );
                    }
                    if ( prerequisite is LevelPrerequisite )
                    {
                        prerequisiteLevels.AddSFSObject( prerequisite.ToDefinitionSFSObject() );
                    }
                    if ( prerequisite is ItemPrerequisite )
                    {
                        prerequisiteItems.AddSFSObject( prerequisite.ToDefinitionSFSObject() );
                    }
                }
				sfsObjectquest.PutSFSArray( "prerequisiteQuests", prerequisiteQuests );
                sfsObjectquest.PutSFSArray( "prerequisiteLevels", prerequisiteLevels );
                sfsObjectquest.PutSFSArray( "prerequisiteItems", prerequisiteItems );
			}
            
			sfsObjectquest.PutUtfStringOrArray( "definition", ToDefinitionXML() );
            return sfsObjectquest;
        }
        
        /// <summary>
        /// Reads the upper-case keys KEY, TYPE, NAME and SUBTYPE. Lists and dictionaries are
        /// appended to and never cleared, so a second call duplicates tasks, and the repeated Add
        /// calls throw.
        /// </summary>
        public void FromDefinitionSFSObject(ISFSObject sfsQuest)
        {
            key = sfsQuest.GetUtfString( "KEY" );
            // An empty or missing TYPE becomes QuestType.NONE; otherwise the string is converted
            // with QuestType's explicit cast.
            QuestType = string.IsNullOrEmpty( sfsQuest.GetUtfString( "TYPE" ) ) ? QuestType.NONE : (QuestType) sfsQuest.GetUtfString( "TYPE" );
            name = sfsQuest.GetUtfString( "NAME" );
			IsActive = sfsQuest.GetBool(IsActiveAttrName);
			Priority = sfsQuest.GetBool(PriorityAttrName);
			questSubtype = string.IsNullOrEmpty( sfsQuest.GetUtfString( "SUBTYPE" ) ) ? QuestSubtype.Mission : StringUtil.ParseEnum<QuestSubtype>( sfsQuest.GetUtfString( "SUBTYPE" ) );
            
            string definition = sfsQuest.GetUtfStringOrArray( "DEFINITION" );
            XMLNode questNode = string.IsNullOrEmpty( definition ) ? null : XMLNodeHandler.convert( definition );
           
			if ( questNode != null )
            {
                int sideQuestJobBoardLocInt = 0;
                // A missing or non-numeric attribute leaves the value 0, which is
                // SideQuestJobBoardLocation.None.
                int.TryParse( questNode.GetString( SideQuestShowOnJobBoardAttrName ), out sideQuestJobBoardLocInt);
                SideQuestShowOnJobBoard = (SideQuestJobBoardLocation) sideQuestJobBoardLocInt;
				
				try
				{
					// GetInteger returns a nullable, so a missing attribute makes .Value throw;
					// the catch turns that into EpisodeCode.None.
					EpisodeReq = (EpisodeCode)questNode.GetInteger(EpisodeReqAttrName).Value;
				}
				catch (Exception)
				{
					EpisodeReq = EpisodeCode.None;
				}
				
				FirstTaskKey = questNode.GetString(FirstTaskKeyAttrName);
                Description = questNode.GetTextNode(DescriptionTextNodeName);
                InitialText = questNode.GetTextNode(InitialTextNodeName);
                CompleteText = questNode.GetTextNode(CompleteTextNodeName);
                GiverText = questNode.GetTextNode(GiverTextNodeName);
                QuestionText = questNode.GetTextNode(QuestionTextNodeName);
                GiverKey = questNode.GetAttribute(GiverKeyAttrName);
				OnStartCommands = questNode.GetTextNode( OnStartCommandsTextNodeName );
				OnCompleteCommands = questNode.GetTextNode( OnCompleteCommandsTextNodeName );
				UnlockableRAChapterKey = questNode.GetString( UnlockRAChapterAttrName );
				PrerequisiteConditions = questNode.GetTextNode(PrerequisiteConditionsNodeName);

                foreach( XMLNode variableNode in questNode.GetNodesOfType( VariableNodeName ) )
    			{
    				Variables.Add( variableNode.GetString(KeyAttrName), variableNode.GetString( ValueAttrName ) );
    			}
				
				foreach (XMLNode taskNode in questNode.GetNodesOfType("task"))
				{
					QuestTask task = new QuestTask();
					task.FromXML(taskNode);
					tasks.Add(task);
				}
				
				// Each graph is indexed in npcDialogue by the same rule as AddDialogue, then added
				// to allDialogue whatever its name and registered with QuestManager under its
				// graphKey.
				foreach (XMLNode dNode in questNode.GetNodesOfType("exeq"))
				{
					ExecutionGraph d = new ExecutionGraph();
					
					d.FromXML(dNode);
					
					if (!string.IsNullOrEmpty(d.npcKey))
					{
						string key = d.name;
						if (!key.StartsWith("ITM_"))
						{
							key = d.npcKey;
						}
						if (npcDialogue.ContainsKey(d.npcKey))
						{
							npcDialogue[d.npcKey].Add( key, d );
						}
						else
						{
							npcDialogue.Add( d.npcKey , new Dictionary<string, ExecutionGraph>(){ { key, d } } );
						}
					}
					
					allDialogue.Add(d.graphKey, d);
					QuestManager.Instance.CacheDialogue(d.graphKey, d);
				}
				
				
				// Only the first "package" node is used for rewards.
				rewards = Item.Package.FromXml(questNode.GetFirstNodeOfType("package"));
				
				foreach ( XMLNode prereqNode in questNode.GetNodesOfType("prereq") )
                {
					// Prerequisite nodes that CreateFromDefinitionXML cannot turn into an object
					// come back null and are dropped.
					BaseQuestPrerequisite prerequisite = BaseQuestPrerequisite.CreateFromDefinitionXML( prereqNode );
					if ( prerequisite != null )
					{
						prerequisites.Add( prerequisite );
					}
                }
				
				foreach (LevelPrerequisite prerequisite in prerequisites.OfType<LevelPrerequisite>())
				{
					level = prerequisite.CharLevelId;
				}
				
				foreach (XMLNode session in questNode.GetNodesOfType(QuestCondition.NodeName))
				{
					QuestCondition c = QuestCondition.CreateFromXML(session);
					if (c != null)
					{
						conditions.Add(c);
					}
				}
				
				defnLoaded = true;
            }
        }
		
		/// <summary>
		/// Null or empty keys give null. Otherwise returns the first task, in definition order,
		/// whose key is equal; a task with a null key makes the lambda throw.
		/// </summary>
		public QuestTask FindTask( string key )
		{
			if ( string.IsNullOrEmpty( key ) )
			{
				return null;
			}
			return tasks.FirstOrDefault( q => q.key.Equals( key ) );
		}

		/// <summary>
		/// Adds or overwrites the value, then pushes the quest to QuestManager and raises a
		/// "QuestVarUpdated" event carrying the key and the new value.
		/// </summary>
		public void UpdateVariable(string variableKey, string value)//public accessor of Variables used by exeq.
		{
			if (Variables.ContainsKey(variableKey))
			{
				Variables[variableKey] = value;
			}
			else
			{
				Variables.Add(variableKey, value);
			}

			QuestManager.Instance.UpdateQuest(this);
			QuestEvent qe = new QuestEvent("QuestVarUpdated");
			qe.Key = variableKey;
			qe.parameters[ValueAttrName] = value;
			QuestManager.Instance.ProcessEvent(qe);
		}

		/// <summary>
		/// Saves the quest and raises "QuestVarRemoved" even when the variable did not exist.
		/// </summary>
		public void RemoveVariable(string variableKey)
		{
			if (Variables.ContainsKey(variableKey))
			{
				Variables.Remove(variableKey);
			}
			
			QuestManager.Instance.UpdateQuest(this);
			QuestEvent qe = new QuestEvent("QuestVarRemoved");
			qe.Key = variableKey;
			QuestManager.Instance.ProcessEvent(qe);
		}
		
		public UpdateStatus ToShowStatus { get { return toShowStatus; } set { toShowStatus = value; } }

		// Move to next task and update status appropriately.
		//
		//Public method that is safe to call at any time. This method will also wait for the exitting message panel
		//to end if it is the side questcompletes panel
		public void MoveToNextTaskAsync(Action onComplete)
		{
			if (onComplete != null && UIGamePanelManager.Instance != null && UIGamePanelManager.Instance.IsPanelShowing<UISideQuestCompletePanel>())
			{
				// Declared before it is assigned so the lambda can refer to itself when it
				// unsubscribes.
				Action<UIGamePanelManager> onEmpty = null;
				onEmpty = (ui) => 
				{
					QuestManager.Instance.StartCoroutine(MoveToNextTaskCoroutine(() => 
					{
						UIGamePanelManager.Instance.OnEmpty.Unsubscribe(onEmpty);
				
						if (onComplete != null)
						{
							onComplete();
						}
					}));
				};
				UIGamePanelManager.Instance.OnEmpty.Subscribe(onEmpty);
			}
			else
			{
				QuestManager.Instance.StartCoroutine(MoveToNextTaskCoroutine(onComplete));
			}
		}
		
		/// <summary>
		/// Check/Update quest completion
		/// </summary>
		public void CheckQuestAsync(Action onComplete)
		{
			// A completed quest just calls back. For MAIN quests, a current task only re-checks
			// its own completion here, while having no current task starts or advances tasks and
			// saves before calling back, returning early so the callback runs only once.
			if( IsCompleted )
			{
                if (onComplete != null)
                {
                    onComplete();
                }
                return;
			}
			if (QuestType == QuestType.MAIN)
			{
				if( CurrentTask != null )
				{
					CurrentTask.CheckCompletion();
				}
				else if ( !IsEndEpisodeQuest && !IsCompleted )
				{
					MoveToNextTaskAsync( () => 
                    {
                        QuestManager.Instance.UpdateQuest(this);
    					if (onComplete != null)
    					{
    						onComplete();
    					}
                    });
					return;
				}
			}
			if(QuestType == QuestType.SIDE)
			{
                // An empty condition list counts as met, so a SIDE quest with no conditions
                // completes on its first check; the loop stops at the first unmet condition, and
                // later ones are not re-checked.
                bool completed = true;
                foreach(QuestCondition condition in conditions)
                {
                    condition.Check();
                    if(!condition.IsMet)
                    {
                        completed = false;
                        break;
                    }
                }
                if(completed)
                {
                    CheckQuestCompletion();
                }
			}
			if (onComplete != null)
			{
				onComplete();
			}
		}

		/// <summary>
		/// Runs only while the status is exactly S. Variables are handled first, then the current
		/// task, and a finished task starts advancing with no callback, so it never waits for the
		/// complete panel; conditions come last.
		/// </summary>
		public void ProcessEvent(QuestEvent qe, QuestEventResult qer)
		{
			if (!CanProcessEvents())
			{
				return;
			}
			
			ProcessSpecialEvents(qe, qer); // Do what we do when we are not interested in this event
			
			if (ProcessCurrentTask(qe, qer))
			{
				MoveToNextTaskAsync(null); // If we are done, move on to the next task
			}
			
			if (ProcessConditions(qe, qer))
			{
				CheckQuestAsync(null);
			}
		}

		/// <summary>
		/// Clears every variable, including definition defaults, and points at the first task
		/// without starting it, so userTasks stays empty until the next advance.
		/// </summary>
		public void Debug_Reset()
		{
            _status = QuestStatus.S;
			userTasks.Clear();
			Variables.Clear();
			_currentTaskKey = FirstTaskKey;
			
			QuestManager.Instance.UpdateQuest(this);
		}
		
		// Initialize this quest
		//
		public void InitAsync(Action onComplete)
		{
			QuestManager.Instance.StartCoroutine(InitCoroutine(onComplete));
		}
		
		/// <summary>
		/// The current task's dialogue takes precedence over quest-level dialogue; both are looked
		/// up as [npc][npc], matching how non-ITM graphs are keyed.
		/// </summary>
		public ExecutionGraph FindNPCDialogue(string npcName)
		{
			if ( HasNpcTaskDialogue( npcName ) )
			{
				return CurrentTask.npcDialogue[npcName][npcName];
			}
			if ( npcDialogue.ContainsKey( npcName ) && npcDialogue[npcName].ContainsKey( npcName ) )
            {
                return npcDialogue[npcName][npcName];
            }
			
			return null;
		}
		
		
		/// <summary>
		/// The inner key here is the item key, which for "ITM_" graphs is the graph name.
		/// </summary>
		public ExecutionGraph FindNPCItemDialogue(string npcName, string itemKey)
		{
			if ( HasNpcTaskItemDialogue( npcName, itemKey ) )
			{
				return CurrentTask.npcDialogue[npcName][itemKey];
			}
			if ( npcDialogue.ContainsKey( npcName ) && npcDialogue[npcName].ContainsKey( itemKey ) )
			{
				return npcDialogue[npcName][itemKey];
			}
			
			return null;
		}
		
		public bool HasNpcTaskDialogue( string npcName )
		{
			return CurrentTask != null && CurrentTask.npcDialogue.ContainsKey( npcName ) && CurrentTask.npcDialogue[npcName].ContainsKey( npcName );
		}
		
		public bool HasNpcTaskItemDialogue( string npcName, string itemKey )
		{
			return CurrentTask != null && CurrentTask.npcDialogue.ContainsKey( npcName ) && CurrentTask.npcDialogue[npcName].ContainsKey( itemKey );
		}
		
		public void Debug_SetCompleted(bool completed)
		{
            // A handed-in quest is left alone; otherwise each current task is marked done and
            // advanced until none remains, and the quest is then forced to C.
            if ( _status == QuestStatus.H )
            {
                return;
            }
			
			while(CurrentTask != null)
			{
				CurrentTask.SetCompleted(true);
				MoveToNextTaskAsync(null);
			}
			
            //set Complete
            _status = QuestStatus.C;
            this.toShowStatus = UpdateStatus.Completed;
		}

		/// <summary>
		/// Only a completed quest that is not yet handed in can be handed in. The status switches
		/// to H before the coroutine starts, so a repeat call returns false while it runs. A true
		/// result means the hand-in has started, not that it has finished.
		/// </summary>
		public bool HandIn(bool silent = false)
		{
			if (IsHandedIn || !IsCompleted) return false;

            // Set this quest to HandedIn
            _status = QuestStatus.H;
            QuestManager.Instance.PreviousMainQuestKey = key;
			QuestManager.Instance.StartCoroutine( HandInCoroutine( silent ) );
			return true;
		}
		
		public bool IsAccepted { get { return _status >= QuestStatus.S; } }
		public bool IsCompleted { get { return _status >= QuestStatus.C; } }
		public bool IsHandedIn { get { return _status >= QuestStatus.H; } }
		
		/// <summary>
		/// Marks completion without touching tasks; calling it again on a completed quest changes
		/// nothing.
		/// </summary>
		public void CheckQuestCompletion()
		{
            if ( IsCompleted )
            {
				return;
            }
            _status =  QuestStatus.C;
			ToShowStatus = UpdateStatus.Completed;
		}
		
		/// <summary>
		/// int.Parse throws a FormatException if the stored value is not numeric. The quest is
		/// locked only when a code is set and the player does not have that episode.
		/// </summary>
		public bool CheckIsLocked()
		{
			string varValue = string.Empty;
			EpisodeCode code = EpisodeCode.None;
			if (Variables.TryGetValue(LockedQuestVarName, out varValue) && !string.IsNullOrEmpty(varValue))
			{
				code = (EpisodeCode)int.Parse(varValue);
			}
			return code != EpisodeCode.None && !Singleton<PermissionManager>.Instance.HasEpisode(code);
		}
		
		/// <summary>
		/// Goes through UpdateVariable and RemoveVariable, so locking and unlocking also save the
		/// quest and raise a variable event.
		/// </summary>
		public void Lock(bool lockState)
		{
			if ( lockState )
			{
				UpdateVariable( LockedQuestVarName, ((int) QuestManager.Instance.NextEpisode.Code).ToString() );
			}
			else
			{
				RemoveVariable( LockedQuestVarName );
			}
		}
		
		IEnumerator InitCoroutine(Action onComplete)
		{
			SafeCoroutine c = QuestManager.Instance.StartSafeCoroutine(InitSubCoroutine());
			yield return c.coroutine;
			
			if (onComplete != null)
			{
				onComplete();
			}
			yield break;
		}
		
		IEnumerator InitSubCoroutine()
		{
			_status = QuestStatus.S;
			
			if ( !string.IsNullOrEmpty( this.OnStartCommands ) )
			{
				// The flag is cleared by the command manager's callback, and the coroutine yields
				// one frame at a time until that happens.
				bool busy = true;
				CommandManager.Instance.ExecuteCommands( this.OnStartCommands, () => busy = false );
				while ( busy )
				{
					yield return null;
				}
			}

			yield break;
		}
		
		/// <summary>
		/// A null task calls back at once and records nothing. Both callers pass CurrentTask, so
		/// the entry added to userTasks is the task being started; the start hook fires before
		/// task.StartAsync.
		/// </summary>
		void StartTaskAsync(QuestTask task, Action onComplete)
		{
			if (task == null)
			{
				if (onComplete != null)
				{
					onComplete();
				}
				return;
			}
			
			userTasks.Add(CurrentTask);//used to track progress through quest
			toShowStatus = UpdateStatus.NewTask;
			
			if (QuestManager.Instance.onQuestTaskStart != null)
			{
				QuestManager.Instance.onQuestTaskStart(this, task);
			}
			
			task.StartAsync(onComplete);
		}
		
		IEnumerator MoveToNextTaskCoroutine(Action onComplete)
		{
			SafeCoroutine c = QuestManager.Instance.StartSafeCoroutine(MoveToNextTaskSubCoroutine());
			yield return c.coroutine;
			
			if (onComplete != null)
			{
				onComplete();
			}
			yield break;
		}
		
		/// <summary>
		/// Trace with tasks A then B, where A is done and B is not: A is checked and completed, the
		/// key moves to B, B is started and checked, and the loop breaks, leaving the status
		/// unchanged. A null FirstTaskKey skips the loop and marks the quest C immediately. A key
		/// that matches no task makes CurrentTask null, and the next call on it throws.
		/// </summary>
		IEnumerator MoveToNextTaskSubCoroutine()
		{
			Debug.Log("MoveToNextTask has been called. Current task [" + _currentTaskKey + "]");
			bool busy = false;
			
			if (_currentTaskKey == null && !IsCompleted)
			{
				_currentTaskKey = FirstTaskKey;
				
				busy = true;
				StartTaskAsync(CurrentTask, () => busy = false);
				while (busy) yield return null;
			}
			
			while (_currentTaskKey != null)
			{
				CurrentTask.CheckCompletion();
				if (!CurrentTask.IsCompleted)
				{
					break;
				}
				
				QuestTask toCompleteTask = CurrentTask;
				
				Debug.Log( "MoveToNextTask has been called - key current sits as " + this.key);
				
				// The key moves on before the old task's Complete and the hook run, so CurrentTask
				// already returns the next task while the hook is called.
				_currentTaskKey = CurrentTask.GetNextTaskKey();
				
				toCompleteTask.Complete();
				if (QuestManager.Instance.onQuestTaskComplete != null)
				{
					QuestManager.Instance.onQuestTaskComplete(this, toCompleteTask);
				}
				
				if (_currentTaskKey != null)
				{
					busy = true;
					StartTaskAsync(CurrentTask, () => busy = false);
					while (busy) yield return null;
				}
			}
			
			if (_currentTaskKey == null)
			{
                _status = QuestStatus.C;
                this.toShowStatus = UpdateStatus.Completed;
			}
			
			yield break;
		}
				
		/// <summary>
		/// Exceptions from rewards, the hook or saving are logged so the commands and the
		/// transaction end still run. The 0.3 second pause happens only when completion commands
		/// ran. The coroutine then waits for the callback given to Start before moving to the next
		/// quest and showing the panel or refreshing the HUD icons.
		/// </summary>
		IEnumerator HandInCoroutine( bool silent )
		{
			//log out transaction
			bool waitingForTransaction = true;
			Singleton< RequestManager >.Instance.UserTransactionStack.Start( Singleton<GameCore>.Instance.SmartFox, "HandIn",  () => waitingForTransaction = false );
			
			try
			{
				Item.ItemManager.Instance.AddPackage(rewards);
				
				if ( QuestManager.Instance.onQuestHandin != null )
				{
			        QuestManager.Instance.onQuestHandin( this );
				}
				
				if ( QuestManager.Instance.activeQuests.Contains( this ) )
				{
					QuestManager.Instance.activeQuests.Remove(this);
				}
				
				QuestManager.Instance.UpdateQuest(this);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
			
			bool busy = false;
			
			if ( !string.IsNullOrEmpty( OnCompleteCommands ) )
			{
				busy = true;
				CommandManager.Instance.ExecuteCommands( OnCompleteCommands, () => busy = false );
				while ( busy )
				{
					yield return null;
				}
				yield return new WaitForSeconds( 0.3f );
			}
			
			UnlockRAChapter();
			
			Singleton< RequestManager >.Instance.UserTransactionStack.End( "HandIn" );
			while ( waitingForTransaction ) yield return null;
			
			
			SafeCoroutine c = QuestManager.Instance.StartSafeCoroutine(HandInSubCoroutine());
			yield return c.coroutine;
			if (!silent)
			{
				UISideQuestCompletePanel completePanel = UIGamePanelManager.Instance.Show<UISideQuestCompletePanel>();
				completePanel.Initialise( this );
				
				QuestManager.Instance.OfferCharacterSidequest(true);
            }
            else
            {
                    UIGamePanelManager.Instance.TheHUD.UIQuestIcons.PopulateSideQuests();
            }
		}
		
		/// <summary>
		/// MAIN quests wait for QuestManager to report the next main quest; SIDE quests clear and
		/// precache the giver's next quest without waiting.
		/// </summary>
		IEnumerator HandInSubCoroutine()
		{
			bool busy = false;
			if (QuestType == QuestType.MAIN)
			{
				busy = true;
				QuestManager.Instance.GoToNextMainQuest( (questFound) => busy = false );
				while ( busy )
				{
					yield return null;
				}
			}
			else if (QuestType == QuestType.SIDE)
			{
				QuestManager.Instance.ClearNextCharacterQuest(GiverKey, QuestKey);
				QuestManager.Instance.PrecacheNextCharacterQuest(GiverKey, false);
			}
		}
		
		#region Message Handling

		/// <summary>
		/// Because the status values are ordered, this is true only when the status is exactly S.
		/// </summary>
		bool CanProcessEvents()
		{
			return IsAccepted && !IsCompleted;
		}
		
		/// <summary>
		/// Only variables that already exist are changed, so these events never create new ones.
		/// For AddToQuestVar, a non-numeric current value counts as 0; for example "3" plus an
		/// amount of 2 stores "5". A missing or wrongly typed parameter makes the cast throw.
		/// </summary>
		void ProcessSpecialEvents(QuestEvent qe, QuestEventResult qer)
		{
			if (qe.Type == "PropChangeState" && Variables.ContainsKey(qe.Path))
			{
				Variables[qe.Path] = (string)qe.parameters["state"];
				qer.dirty = true;
			}
			
			if (qe.Type == "AddToQuestVar" && Variables.ContainsKey(qe.Path))
			{
				int existingValue = 0;
				int.TryParse(Variables[qe.Path], out existingValue);
				int newValue = existingValue + (int)qe.parameters["amount"];
				Variables[qe.Path] = newValue.ToString();
				qer.dirty = true;
			}
			
			if ( qe.Type == "GraphComplete" )
			{
				if ( allDialogue.ContainsKey( qe.Key ) )
				{
					qer.dirty = true;
				}

				if (CurrentTask != null && CurrentTask.allDialogue.ContainsKey(qe.Key))
				{
					qer.dirty = true;
				}
			}
		}
		
		/// <summary>
		/// questCompleted records the status before advancing, because MoveToNextTaskAsync runs
		/// only after this method returns.
		/// </summary>
		bool ProcessCurrentTask(QuestEvent qe, QuestEventResult qer)
		{
			if (_currentTaskKey == null) return false;

			CurrentTask.ProcessEvent(qe, qer);

			if (qer != null && qer.taskCompleted)
			{
				qer.questCompleted = IsCompleted;
				qer.dirty = true;

				return true;
			}
			
			return false;
		}
		
		/// <summary>
		/// Returns qer.dirty, which earlier steps may already have set, so for SIDE quests any
		/// event that dirtied the result leads to a completion check.
		/// </summary>
		bool ProcessConditions(QuestEvent qe, QuestEventResult qer)
		{
			if ( QuestType != QuestType.SIDE )
			{
				return false;
			}
			
			foreach (QuestCondition c in conditions)
			{
				bool wasMet = c.IsMet;
				c.ProcessEvent(qe, qer);
				
				if ( wasMet != c.IsMet )
				{
					qer.dirty = true;
				}
			}
			
			return qer.dirty;
		}
		
		#endregion
		
		
		/// <summary>
		/// Does nothing without a chapter key; otherwise sends the unlock request and logs success
		/// or failure in its callback.
		/// </summary>
		bool UnlockRAChapter()
		{
			if ( !string.IsNullOrEmpty( UnlockableRAChapterKey ) )
			{
				return TAExtensionRequestUtility.UnlockRAChapter( Singleton<GameCore>.Instance.SmartFox, (r) => Debug.Log( "Unlock RA chapter \"" + UnlockableRAChapterKey + "\": " + ( r ? "success" : "fail" ) ), UnlockableRAChapterKey );
			}
			return false;
		}
	}
}
