/*
 * Counts ItemAdded events whose key equals ValueKey, adding each event's amount toward the target.
 */
using UnityEngine;
using DataObjectStore;

namespace QuestSystem {
    public class ItemsAcquiredCondition : ValueReachedCondition {
        public const string TypeKey = "ItemAdded";

        public override void ProcessEvent (QuestEvent qe, QuestEventResult qer) {
            if(qe.Type.Equals(TypeKey) && qe.Key.Equals(ValueKey)) {
                UpdateAmount(qe, qer);
            }
        }
    }
}
