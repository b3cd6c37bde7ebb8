/*
 * Holds one step of a quest: its conditions, rewards, exits to later tasks, descriptions, command
 * strings run on start and on completion, and the dialogue graphs tied to it. Design data enters
 * through AddCondition, AddNextTask, AddDialogue or FromXML, and ToXML writes it back. Player
 * progress travels separately through ToUserXML and FromUserXML, which match conditions by key and
 * graphs by graphKey. At play time StartAsync resets the conditions, ProcessEvent feeds events to
 * each condition and re-checks completion when something changed, and GetNextTaskKey picks the
 * exit to follow. Dialogue graphs whose name starts with "ITM_" are kept only in npcDialogue; all
 * others are also kept in allDialogue.
 */
using ExeQ;
using Sfs2X.Entities.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuestSystem
{
    [Serializable]
    public class QuestTask
    {
        const string OnStartCommandsTextNodeName = "onStart";
        const string OnCompleteCommandsTextNodeName = "onComplete";
        const string ItemDialoguePrefix = "ITM_";
        public string name;
        public string text;
        public string key;
        public string npcKey;
        /// <summary>
        /// AddCondition assigns default keys from this list's count, and progress loading matches
        /// entries by key.
        /// </summary>
        public List<QuestCondition> conditions = new List<QuestCondition>(0);
        public List<Reward> rewards = new List<Reward>(0);
        public List<Exit> Exits = new List<Exit>();
        public List<QuestTaskDescription> Descriptions = new List<QuestTaskDescription>();
        // NPC Key  -> (Condition Description -> Dialogue Graph)
        public Dictionary<string, Dictionary<string, ExecutionGraph>> npcDialogue = new Dictionary<string, Dictionary<string, ExecutionGraph>>(0);
        // Dialogue Key -> Dialogue Graph
        public Dictionary<string, ExecutionGraph> allDialogue = new Dictionary<string, ExecutionGraph>(0);
        [NonSerialized]
        bool _isCompleted = false;
        [NonSerialized]
        bool _handedIn = false;
        [NonSerialized]
        Guid _ident = Guid.Empty;
        public ExecutionGraph initDialogue { get; set; }
        [UnityEngine.SerializeField]
        private string savedIdent = string.Empty;
        public string OnStartCommands { get; set; }
        public string OnCompleteCommands { get; set; }

        public QuestTask()
        {
            // Each new task gets a fresh identifier, stored in both fields so they agree from
            // construction.
            _ident = Guid.NewGuid();
            savedIdent = _ident.ToString("N");
        }

        public string IdentString
        {
            get { return savedIdent; }
        }

        public Guid Ident
        {
            get
            {
                // Rebuilds the Guid from savedIdent when the runtime field is empty. A string that
                // Guid cannot parse leaves both fields set to Guid.Empty instead of throwing.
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
        public bool IsCompleted
        {
            get { return _isCompleted; }
        }

        public bool IsHandedIn
        {
            get { return _handedIn; }
        }

        public void StartAsync(Action onComplete)
        {
            // Clears completion and each condition's state before the start commands run, so a
            // restarted task begins unmet. _handedIn is left as it is.
            _isCompleted = false;
            conditions.ForEach(c => c.Reset());

            // During a room transition the start commands wait until the next explorable room is
            // entered, so onComplete also fires only after that.
            if (Transition.TransitionManager.IsTransitioning)
            {
                Transition.TransitionManager.OnNextEnterExplorableRoom.Subscribe(data =>
                {
                    ExecuteOnStartCommands(onComplete);
                });
            }
            else
            {
                ExecuteOnStartCommands(onComplete);
            }
        }

        private void ExecuteOnStartCommands(Action onComplete)
        {
            // With no commands, onComplete runs at once so the caller's continuation still
            // happens. A null onComplete is allowed.
            if (string.IsNullOrEmpty(OnStartCommands))
            {
                if (null != onComplete)
                {
                    onComplete();
                }
                return;
            }

            CommandManager.Instance.ExecuteCommands(OnStartCommands, onComplete);
        }

        public bool ProcessEvent(QuestEvent qe, QuestEventResult qer)
        {
            Log.TrackInfo("Quest", "Processing event: " + qe);
            // qer is shared with the caller. dirty is set when any condition's IsMet flips, and a
            // dirty flag the caller already set also triggers the completion check below.
            foreach (QuestCondition condition in conditions)
            {
                bool prevConditionMet = condition.IsMet;
                condition.ProcessEvent(qe, qer);
                if (prevConditionMet != condition.IsMet)
                {
                    qer.dirty = true;
                }
            }
            if (qer.dirty)
            {
                CheckCompletion();
                // CheckCompletion returns early once the task is completed, so taskCompleted is
                // reported again for an already completed task whenever qer is dirty.
                if (_isCompleted)
                {
                    qer.dirty = true;
                    qer.taskCompleted = true;
                }
            }
            // Results always go out through qer, and the return value is always false.
            return false;
        }

        public void Complete()
        {
            // Only runs the completion commands, with no callback. The completion and hand-in
            // flags are not changed here.
            Debug.Log("OnCompleteCommands register as " + OnCompleteCommands);
            if (!string.IsNullOrEmpty(OnCompleteCommands))
            {
                //Execute onComplete Commands
                CommandManager.Instance.ExecuteCommands(OnCompleteCommands, null);
            }
        }

        /// <summary>
        /// Sets the task status.
        /// If completed is false, all conditions are set as not met.
        /// Otherwise all are set as met.
        /// </summary>
        /// <param name="completed">
        /// If set to <c>true</c> complete.
        /// </param>
        public void SetCompleted(bool completed)
        {
            Debug.Log("Set Completed Called");
            // Sets the flags directly, without CheckCompletion or any commands. _handedIn is
            // untouched.
            if (completed)
            {
                _isCompleted = true;
                conditions.ForEach(c => { c.IsMet = true; });
            }
            else
            {
                _isCompleted = false;
                conditions.ForEach(c => { c.IsMet = false; });
            }
        }

        public ExecutionGraph FindDialogue(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }
            // Only allDialogue is searched, so graphs whose name starts with the ITM_ prefix are
            // never returned.
            if (allDialogue.ContainsKey(key))
            {
                return allDialogue[key];
            }
            return null;
        }

        /// Quest Design
        public void AddNextTask(string nextTaskKey, List<QuestCondition> conditions)
        {
            // A task keeps at most one exit built this way; a second call logs an error and is
            // ignored. FromXML can still load several exits.
            if (Exits.Count > 0)
            {
                Debug.LogError("Multiple exits detected, not supported yet!");
                return;
            }
            Exit e = new Exit();
            e.nextTaskKey = nextTaskKey;
            e.conditions = conditions;
            Exits.Add(e);
        }

        /// <summary>
        /// Adds the condition.
        /// </summary>
        /// <param name="condition">
        /// Condition.
        /// </param>
        public void AddCondition(QuestCondition condition)
        {
            if (condition.key == null)
            {
                // The default key is the task key plus the condition's index. For example, task
                // "talk" with two conditions already gets "talk2". FromUserXML later matches on
                // this key.
                condition.key = key + conditions.Count;
            }
            conditions.Add(condition);
        }

        /// Quest Task content building
        public void AddDialogue(ExecutionGraph graph)
        {
            // Item graphs are recognised by name, while allDialogue is keyed by graphKey.
            // Dictionary.Add throws if that graphKey is already present.
            string key = graph.name;
            if (!(key.StartsWith(ItemDialoguePrefix)))
            {
                allDialogue.Add(graph.graphKey, graph);
            }

            // An initial graph becomes initDialogue and is not filed under its NPC.
            if (graph.isInitial)
            {
                initDialogue = graph;
            }
            else if (!string.IsNullOrEmpty(graph.npcKey))
            {
                // Non-item graphs are filed under the NPC key at both levels (npcKey to npcKey),
                // so each NPC holds one such graph. Item graphs are filed under their own name, so
                // an NPC can hold several.
                if (!(key.StartsWith(ItemDialoguePrefix)))
                {
                    key = graph.npcKey;
                }
                if (npcDialogue.ContainsKey(graph.npcKey))
                {
                    // Add throws on a repeated inner key. FromXML checks first and keeps the first
                    // graph instead.
                    npcDialogue[graph.npcKey].Add(key, graph);
                }
                else
                {
                    npcDialogue.Add(graph.npcKey, new Dictionary<string, ExecutionGraph>() { { key, graph } });
                }
            }
        }

        public XMLNode ToXML()
        {
            XMLNode taskNode = new XMLNode("task");
            taskNode.SetAttribute("key", key);
            taskNode.SetAttribute("npc", npcKey);
            taskNode.AddTextNode("name", name);
            taskNode.AddTextNode("text", text);
            //Descriptions
            XMLNode descNode = new XMLNode("descriptions");
            foreach (QuestTaskDescription d in Descriptions)
            {
                descNode.AddNode(d.ToXml());
            }
            taskNode.AddNode(descNode);
            // Empty command strings produce no node.
            if (!string.IsNullOrEmpty(OnStartCommands))
            {
                taskNode.AddTextNode(OnStartCommandsTextNodeName, OnStartCommands);
            }
            if (!string.IsNullOrEmpty(OnCompleteCommands))
            {
                taskNode.AddTextNode(OnCompleteCommandsTextNodeName, OnCompleteCommands);
            }

            // Only the next task key is written. Exit conditions are not serialized, so exits read
            // back by FromXML have empty condition lists.
            foreach (Exit e in Exits)
            {
                XMLNode xe = new XMLNode("exit");
                xe.SetAttribute("nextTask", e.nextTaskKey);
                taskNode.AddNode(xe);
            }

            // All dialogue -----------------------------
            foreach (KeyValuePair<string, ExecutionGraph> entry in allDialogue)
            {
                XMLNode xed = entry.Value.ToXML();
                taskNode.AddNode(xed);
            }

            // Item graphs are not in allDialogue, so they are written here from npcDialogue.
            // Non-item graphs were already written above.
            foreach (KeyValuePair<string, Dictionary<string, ExecutionGraph>> kvp in npcDialogue)
            {
                foreach (KeyValuePair<string, ExecutionGraph> kvp2 in kvp.Value)
                {
                    if (kvp2.Value.name.StartsWith(ItemDialoguePrefix))
                    {
                        taskNode.AddNode(kvp2.Value.ToXML());
                    }
                }
            }

            foreach (QuestCondition qc in conditions)
            {
                XMLNode qnode = qc.ToXML();
                taskNode.AddNode(qnode);
            }

            return taskNode;
        }

        public void FromXML(XMLNode taskNode)
        {
            // Fills this task in place and appends to its lists, so it expects a freshly
            // constructed task. A second call would repeat entries and make allDialogue.Add throw
            // on the same graphKey.
            key = taskNode.GetString("key");
            npcKey = taskNode.GetString("npc");
            name = taskNode.GetTextNode("name");
            text = taskNode.GetTextNode("text");
            //Descriptions
            var desc = taskNode.GetFirstNodeOfType("descriptions");
            if (null != desc)
            {
                foreach (var d in desc.GetNodesOfType(QuestTaskDescription.NodeName))
                {
                    var taskDesc = QuestTaskDescription.FromXml(d);
                    if (null != taskDesc)
                        Descriptions.Add(taskDesc);
                }
            }
            OnStartCommands = taskNode.GetTextNode(OnStartCommandsTextNodeName);
            OnCompleteCommands = taskNode.GetTextNode(OnCompleteCommandsTextNodeName);

            // All dialogue --------------------------
            foreach (XMLNode xed in taskNode.GetNodesOfType("exeq"))
            {
                ExecutionGraph graph = new ExecutionGraph();
                graph.FromXML(xed);
                string key = graph.name;
                // Graphs are filed by the same rules as AddDialogue, except that a repeated inner
                // npcDialogue key keeps the first graph instead of throwing.
                if (!(key.StartsWith(ItemDialoguePrefix)))
                {
                    allDialogue.Add(graph.graphKey, graph);
                }

                if (graph.isInitial)
                {
                    initDialogue = graph;
                }
                else if (!string.IsNullOrEmpty(graph.npcKey))
                {
                    if (!(key.StartsWith(ItemDialoguePrefix)))
                    {
                        key = graph.npcKey;
                    }
                    if (npcDialogue.ContainsKey(graph.npcKey))
                    {
                        if (!npcDialogue[graph.npcKey].ContainsKey(key))
                        {
                            npcDialogue[graph.npcKey].Add(key, graph);
                        }
                    }
                    else
                    {
                        npcDialogue.Add(graph.npcKey, new Dictionary<string, ExecutionGraph>() { { key, graph } });
                    }
                }

                // Every graph, item graphs included, is also cached in QuestManager under its
                // graphKey.
                QuestManager.Instance.CacheDialogue(graph.graphKey, graph);
            }

            foreach (XMLNode node in taskNode.GetNodesOfType("exit"))
            {
                Exit e = new Exit();
                // Exits read here carry no conditions, so when there are several, GetNextTaskKey
                // returns the first.
                e.nextTaskKey = node.GetString("nextTask");
                Exits.Add(e);
            }

            foreach (XMLNode qnode in taskNode.GetNodesOfType("cond"))
            {
                // Condition nodes that CreateFromXML turns into null are skipped.
                QuestCondition con = QuestCondition.CreateFromXML(qnode);
                if (con != null)
                {
                    conditions.Add(con);
                }
            }
        }

        /// <summary>
        /// Player progress only. The completed and handed flags are written as "True" or "False", and only
        /// graphs in allDialogue are included.
        /// </summary>
        public XMLNode ToUserXML()
        {
            XMLNode node = new XMLNode("task");
            node.SetAttribute("key", key);
            node.SetAttribute("completed", _isCompleted.ToString());
            node.SetAttribute("handed", _handedIn.ToString());

            foreach (QuestCondition qc in conditions)
            {
                XMLNode qnode = qc.ToUserXML();
                node.AddNode(qnode);
            }

            // All dialogue -----------------------------
            foreach (KeyValuePair<string, ExecutionGraph> entry in allDialogue)
            {
                XMLNode xed = entry.Value.ToUserXML();
                node.AddNode(xed);
            }

            return node;
        }

        public void FromUserXML(XMLNode node)
        {
            // A missing attribute defaults to false. The values come from bool.ToString in
            // ToUserXML, for example "True".
            _isCompleted = node.GetBoolean("completed", false);
            _handedIn = node.GetBoolean("handed", false);

            foreach (XMLNode qnode in node.GetNodesOfType("cond"))
            {
                XMLNode conditionNode = qnode;
                // Conditions are matched by key, so the definition must be loaded first. Saved
                // keys that match no condition are logged and skipped.
                QuestCondition qc = conditions.FirstOrDefault(c => c.key.Equals(conditionNode.GetString("key")));
                if (null != qc)
                {
                    qc.FromUserXML(conditionNode);
                }
                else
                {
                    Debug.LogError("Trying to set condition: " + conditionNode.GetString("key") + " where none exists");
                }
            }

            foreach (XMLNode xed in node.GetNodesOfType("exeq"))
            {
                // Only graphs in allDialogue can receive saved state. Item graphs and unknown keys
                // are skipped silently.
                ExecutionGraph graph = FindDialogue(xed.GetString("key"));
                if (null != graph)
                {
                    graph.FromUserXML(xed);
                }
            }
        }

        /// Player methods:
        public void CheckCompletion()
        {
            // Completion is sticky: once true, it stays true until SetCompleted(false) or
            // StartAsync clears it.
            if (_isCompleted) return;

            _isCompleted = true;
            // A condition blocks completion only if Check() fails and it was not already marked
            // met. For example, with one condition whose Check is false but IsMet is true and
            // another whose Check is true, the task completes. A task with no conditions completes
            // at once.
            foreach (QuestCondition qc in conditions)
            {
                if (!qc.Check())
                {
                    if (!qc.IsMet)
                    {
                        _isCompleted = false;
                    }
                }
            }
        }

        public string GetNextTaskKey()
        {
            // A single exit is followed without looking at its conditions. Conditions are checked
            // only when there are two or more exits, in list order.
            if (Exits.Count == 0) return null;
            if (Exits.Count == 1) return Exits[0].nextTaskKey;

            //Else check all exit conditions
            foreach (Exit e in Exits)
            {
                bool conditionsMet = true;
                foreach (QuestCondition qc in e.conditions)
                {
                    //If any of the exit conditions are false, this exit is not valid
                    if (!qc.Check())
                    {
                        // The first failing condition rejects the exit. An exit with no conditions
                        // is always accepted.
                        conditionsMet = false;
                        break;
                    }
                }
                //if all conditions m et, return this exit
                if (conditionsMet)
                {
                    return e.nextTaskKey;
                }
            }
            //If got here, there was a problem with exit conditions.
            return null;
        }

        /// Everything else!
        [Serializable]
        public class Reward
        {
            /// <summary>
            /// The defaults describe one unit of currency.
            /// </summary>
            public Type type = Type.Currency;
            public string ident = string.Empty;
            public int value = 1;
            /// <summary>
            /// Not serialized, and holds "-" until something assigns a name.
            /// </summary>
            [NonSerialized]
            public string CachedName = "-";

            public enum Type
            {
                Custom,
                Item,
                Currency,
                Experience,
                Attribute
            }
        }
        //OUTPUT ----------------------------------
        public class Exit
        {
            public string nextTaskKey;
            /// <summary>
            /// Defaults to an empty list, which GetNextTaskKey treats as always satisfied.
            /// </summary>
            public List<QuestCondition> conditions = new List<QuestCondition>(0);
        }
    }
}
