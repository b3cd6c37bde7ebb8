/*
 * Holds one player's progress on a quest definition: variables, the tasks reached, and display
 * flags. FromUserSFSObject parses the XML in the server object's DETAILS string. It pushes saved
 * state into the shared definition objects (tasks, npc dialogue graphs and quest-level
 * conditions), each looked up by key. userTasks then holds those same QuestTask instances.
 * ToSFSQuestChange builds the object for a quest change, and ToString summarises the quest's user
 * details.
 */
using ExeQ;
using Sfs2X.Entities.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuestSystem
{
    public class UserQuest
    {
        private const string VariableNodeName = "var";
        private const string KeyAttrName = "key";
        private const string ValueAttrName = "value";

        public Quest quest;
        public List<QuestTask> userTasks = new List<QuestTask>(0);
        /// <summary>
        /// Set only after a DETAILS payload is parsed; a missing payload leaves it unchanged.
        /// </summary>
        public bool userDataLoaded = false;

        private UpdateStatus toShowStatus = UpdateStatus.None;
        private bool toShow = false;

        public Dictionary<string, string> Variables = new Dictionary<string, string>(0);

        public UserQuest(Quest quest)
        {
            this.quest = quest;
        }

        public bool ToShow
        {
            get { return toShow; }
            set { toShow = value; }
        }

        public UpdateStatus ToShowStatus
        {
            get { return toShowStatus; }
            set { toShowStatus = value; }
        }

        public void FromUserSFSObject(SFSObject sfsQuest)
        {
            // A missing DETAILS string skips all of the loading below.
            var details = null != sfsQuest.GetUtfString("DETAILS") ? Xml.XMLNodeHandler.convert(sfsQuest.GetUtfString("DETAILS")) : null;
            if (null != details)
            {
                toShow = details.GetBoolean("toShow", false);
                foreach (XMLNode node in details.GetNodesOfType(VariableNodeName))
                    Variables[node.GetString(KeyAttrName)] = node.GetString(ValueAttrName);

                // userTasks is rebuilt in payload order. Task nodes whose key matches no
                // definition task are dropped without a log.
                userTasks.Clear();
                foreach (XMLNode taskNode in details.GetNodesOfType("task"))
                {
                    QuestTask taskFound = FindTask(taskNode.GetString(KeyAttrName));
                    if (null != taskFound)
                    {
                        taskFound.FromUserXML(taskNode);
                        userTasks.Add(taskFound);
                    }
                }

                foreach (XMLNode xed in details.GetNodesOfType("exeq"))
                {
                    ExecutionGraph graph = FindDialogue(xed.GetString(KeyAttrName));
                    if (null != graph)
                    {
                        graph.FromUserXML(xed);
                    }
                }

                foreach (XMLNode node in details.GetNodesOfType("cond"))
                {
                    string key = node.GetString(KeyAttrName);
                    // Quest-level conditions are matched by key. Unknown keys are logged and
                    // skipped.
                    QuestCondition con = quest.conditions.FirstOrDefault(c => c.key == key);
                    if (con != null)
                    {
                        con.FromUserXML(node);
                    }
                    else
                    {
                        Debug.LogError("Trying to set condition: " + key + " where none exists");
                    }
                }

                userDataLoaded = true;
            }
        }

        public QuestTask FindTask(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;

            // Uses plain string equality on the task key, and the first match wins.
            return quest.tasks.FirstOrDefault(q => q.key.Equals(key));
        }

        public ExecutionGraph FindDialogue(string key)
        {
            if (string.IsNullOrEmpty(key)) return null;

            // Expects an NPC's graph stored under the NPC key at both levels, the shape
            // QuestTask.AddDialogue builds for non-item graphs. The inner indexer throws
            // KeyNotFoundException if that entry is absent.
            if (quest.npcDialogue.ContainsKey(key))
            {
                return quest.npcDialogue[key][key];
            }
            return null;
        }

        #region Sfs Request

        public static ISFSObject ToSFSQuestChange(string questKey, QuestStatus? status = null, XMLNode details = null)
        {
            // Returns null for an empty key. STATUS and DETAILS are added only when given, and
            // STATUS is sent as the enum member's name.
            if (string.IsNullOrEmpty(questKey))
                return null;

            SFSObject o = new SFSObject();
            o.PutUtfString("QUEST_KEY", questKey);
            if (status != null)
                o.PutUtfString("STATUS", status.ToString());
            if (details != null)
                o.PutUtfStringOrArray("DETAILS", details.ToString());
            return o;
        }

        #endregion

        public override string ToString()
        {
            // Without a quest the summary is an empty string. Null user details print as an empty
            // Details value.
            if (quest == null)
                return string.Empty;

            var details = quest.ToUserDetails();
            string detailsString = null;
            if (null != details)
                detailsString = details.ToString();

            return string.Format("Key={0}, Status={1}, Details={2}",
                quest.key, quest.UserStatus, detailsString);
        }

        #region other

        public enum QuestStatus
        {
            N,
            S,
            C,
            H
        }

        public enum UpdateStatus
        {
            None,
            Updated,
            Completed,
            /// <summary>
            /// New Task without updating the quest itself
            /// </summary>
            NewTask
        }

        #endregion

    }
}
