/*
 * Counts ItemCrafted events for ValueKey one at a time by overwriting the event amount with 1
 * before updating progress.
 */
using UnityEngine;
using DataObjectStore;

namespace QuestSystem {
    public class ItemsCraftedCondition : ValueReachedCondition {
        public const string TypeKey = "ItemCrafted";

        public override void ProcessEvent (QuestEvent qe, QuestEventResult qer) {
            if(qe.Type.Equals(TypeKey) && qe.Key.Equals(ValueKey)) {
                qe.parameters["amount"] = 1;
                UpdateAmount(qe, qer);
            }
        }
    }
}
