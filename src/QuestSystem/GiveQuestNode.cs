/*
 * Execution graph step that starts the quest named at construction, passing false as StartQuest's
 * second argument, then continues along link 0.
 */
using UnityEngine;
using ExeQ;

namespace QuestSystem {
    public class GiveQuestNode : ExecutionNode {
        private string _questKey;

        public GiveQuestNode() {

        }

        public GiveQuestNode(string questKey) {
            _questKey = questKey;
        }

        public override ExecutionNode Execute(ExecutionGraph graph)
        {
            QuestManager.Instance.StartQuest(_questKey, false);
            return GetLinkedNode(graph, 0);
        }
    }
}
