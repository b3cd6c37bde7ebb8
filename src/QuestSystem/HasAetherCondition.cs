/*
 * Completes when the player's aether count reaches a target. Nothing is stored per user: progress
 * is read live from ItemManager on each check and when building the progress text.
 */
using UnityEngine;
using System;
using DataObjectStore;
using Item;

namespace QuestSystem {
    public class HasAetherCondition : QuestCondition {
        private const string TargetAttrName = "target";

        public int TargetValue;

        public override  bool Check () {
            return ItemManager.Instance.Aether.Count >= TargetValue;
        }

        public override void  ProcessEvent (QuestEvent qe, QuestEventResult qer) {
            // Rechecked only on item add or update events, since those are the events handled here
            // that change the aether count.
            if(qe.Type.Equals("ItemUpdated") || qe.Type.Equals("ItemAdded")) {
                if(Check()) {
                    IsMet = true;
                    qer.dirty = true;
                    qer.conditionCompleted = true;
                }
            }
        }

        public override XMLNode ToXML () {
            XMLNode node = base.ToXML ();
            node.SetAttribute(TargetAttrName, TargetValue.ToString());
            return node;
        }

        public override void FromXML(XMLNode node) {
            base.FromXML(node);

            // A missing target attribute defaults to 100.
            TargetValue = node.GetInteger(TargetAttrName, 100);
        }

        public override string ToString () {
            string str = base.ToString() + this.GetAppendText();
            return str;
        }

        public override string GetAppendText () {
            if(TargetValue > 1) {
                // Shows the live count rather than a saved value; 40 aether toward 100 gives "
                // (40/100)".
                return string.Format(" ({0}/{1})", ItemManager.Instance.Aether.Count, TargetValue);
            }
            else {
                return string.Empty;
            }
        }
    }
}
