/*
 * Graph step that sets a quest variable to a fixed value and then continues along link 0.
 */
using UnityEngine;
using ExeQ;

namespace QuestSystem {
    public class UpdateQuestVariableNode : ExecutionNode {
        private string _questKey;
        private string _variableKey;
        private string _value;

        public UpdateQuestVariableNode() {

        }

        public UpdateQuestVariableNode(string questKey, string variableKey, string value) {
            _questKey = questKey;
            _variableKey = variableKey;
            _value = value;
        }

        public override ExecutionNode Execute(ExecutionGraph graph) {
            // With a quest key, only that quest is updated, and only if it is found among accepted
            // quests. An empty key passes the variable and value to
            // QuestManager.UpdateQuestVariables instead.
            if(!string.IsNullOrEmpty(_questKey)) {
            
                Quest quest = QuestManager.Instance.FindAcceptedQuest(_questKey);
                if(quest != null) {
                    quest.UpdateVariable(_variableKey, _value);
                }
            }
            else {
                QuestManager.Instance.UpdateQuestVariables(_variableKey, _value);
            }
            return GetLinkedNode(graph, 0);
        }
    }
}
