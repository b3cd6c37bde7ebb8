/*
 * Completes when the dialogue graph named by GraphKey finishes. Check asks QuestManager whether
 * the player completed that graph, and ProcessEvent marks the condition met on a GraphComplete
 * event for the same key, which is stored in a graph attribute.
 */
using UnityEngine;
using DataObjectStore;
using ExeQ;

namespace QuestSystem {
    public class DialogueCompleteCondition : QuestCondition {
        public string GraphKey;

        public override bool Check ()
        {
            ExecutionGraph graph = QuestManager.Instance.GetDialogueByKey(GraphKey);
            if(graph != null && graph.CompletedByPlayer) {
                return true;
            }
            return false;
        }
        public override void ProcessEvent (QuestEvent qe, QuestEventResult qer)
        {
            // CompletedByPlayer is not consulted here; any GraphComplete event for this key
            // counts.
            if(qe.Type.Equals("GraphComplete") && qe.Key == GraphKey) {
                IsMet = true;
                qer.dirty = true;
                qer.conditionCompleted = true;
            }
        }

        public override XMLNode ToXML () {
            XMLNode graphXML = base.ToXML ();
            graphXML.SetAttribute("graph", GraphKey);
            return graphXML;
        }

        public override void FromXML (XMLNode node) {
            base.FromXML(node);
            GraphKey = node.GetAttribute("graph");
        }
    }
}
