/*
 * Completes when a QuestVariableUpdated event reports that the variable named ValueKey took the
 * string TargetValue; both values are stored as attributes in the definition XML.
 */
using UnityEngine;
using DataObjectStore;
using System;

namespace QuestSystem {
    public class QuestVariableEqualsCondition : QuestCondition {
        private const string ValueKeyAttrName = "valueKey";
        private const string TargetAttrName = "target";

        public string ValueKey;
        public string TargetValue;

        public override void ProcessEvent(QuestEvent qe, QuestEventResult qer) {
            // Check value key and target value
            if(qe.Type.Equals("QuestVariableUpdated") && qe.Key == ValueKey && qe.Quest != null && (string)qe.parameters["value"] == TargetValue) {
                qer.dirty = true;
                qer.conditionCompleted = true;
            }
        }

        public override XMLNode ToXML () {
            XMLNode node = base.ToXML ();
            
            node.SetAttribute(ValueKeyAttrName, ValueKey);
            node.SetAttribute(TargetAttrName, TargetValue);

            return node;
        }
        
        public override void FromXML(XMLNode node) {
            base.FromXML(node);
            
            ValueKey = node.GetString(ValueKeyAttrName);
            TargetValue = node.GetString(TargetAttrName);
        }
    }
}
