/*
 * Graph branch that compares a quest variable, found by quest key and variable name, with a fixed
 * string value. It follows link 0 when the comparison holds and link 1 otherwise.
 */
using UnityEngine;
using ExeQ;

namespace QuestSystem {
    [System.Serializable]
    public class QuestVarCheckNode : ExecutionNode {
        public enum TestType {Equal, NotEqual, Bigger, Smaller, BiggerEqual, SmallerEqual}

        /// <summary>
        /// Nothing in this class changes it from Equal.
        /// </summary>
        private TestType testType = TestType.Equal;
        private string questKey;
        private string varName;
        private string varValue;

        public QuestVarCheckNode() {
            
        }

        public QuestVarCheckNode(string questKey, string varName, string varValue) {
            this.questKey = questKey;
            this.varName = varName;
            this.varValue = varValue;
        }

        public string QuestKey {
            get {return questKey;}
            set {
                questKey = value;
            }
        }

        public string VarName {
            get {return varName;}
            set {
                varName = value;
            }
        }

        public string VarValue {
            get {return varValue;}
            set {
                varValue = value;
            }
        }

        public bool Evaluate(ExecutionGraph graph) {
            // A missing quest or variable makes the check false, so Execute takes link 1 even for
            // NotEqual.
            bool result = false;

            Quest quest = QuestManager.Instance.GetQuest(questKey);
            if(quest != null && quest.Variables.ContainsKey(varName)) {
                string comp = quest.Variables[varName];
                // Only Equal and NotEqual are compared, using ordinal string equality; Bigger
                // through SmallerEqual fall through to false.
                if(testType == TestType.Equal && comp.Equals(varValue)) {
                    result = true;
                }
                else if(testType == TestType.NotEqual && !comp.Equals(varValue)) {
                    result = true;
                }
            }

            return result;
        }

        public override ExecutionNode Execute(ExecutionGraph graph)
        {
            int linkIndex = 0;
            if(Evaluate(graph)) {
                linkIndex = 0;
            }
            else {
                linkIndex = 1;
            }

            return GetLinkedNode(graph, linkIndex);
        }
    }
}
