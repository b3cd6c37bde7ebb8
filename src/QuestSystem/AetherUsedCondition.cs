/*
 * Counts toward a ValueReachedCondition target from every AetherUsed event, without comparing the
 * event key to ValueKey.
 */
using UnityEngine;
using DataObjectStore;

namespace QuestSystem {
    public class AetherUsedCondition : ValueReachedCondition {
        public const string TypeKey = "AetherUsed";

        public override void ProcessEvent (QuestEvent qe, QuestEventResult qer) {
            if(qe.Type.Equals(TypeKey)) {
                UpdateAmount(qe, qer);
            }
        }
    }
}
