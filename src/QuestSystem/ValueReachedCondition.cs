/*
 * Base for counter conditions: events add an amount to Value until it reaches TargetValue, and
 * then the condition is flagged met. ValueKey and TargetValue belong to the definition XML, while
 * Value is saved in the per-user XML. Subclasses filter events of their own type and then reuse
 * UpdateAmount.
 */
using UnityEngine;
using DataObjectStore;
using Item;

namespace QuestSystem {
    public class ValueReachedCondition : QuestCondition {
        protected const string ValueKeyAttrName = "valueKey";
        protected const string TargetAttrName = "target";
        protected const string ValueAttrName = "value";

        /// <summary>
        /// QuestKey is not read or serialized in this class.
        /// </summary>
        public string QuestKey;
        public string ValueKey;
        public int TargetValue;
        public int Value;

        public override bool Check() {
            if(Value >= TargetValue) {
                return true;
            }
            return false;
        }

        public override void ProcessEvent(QuestEvent qe, QuestEventResult qer) {
            // Handles the generic AddToConditionVar event for the matching key; subclasses replace
            // this filter.
            if(qe.Type.Equals("AddToConditionVar") && qe.Key == ValueKey) {
                UpdateAmount(qe, qer);
            }
        }

        protected void UpdateAmount(QuestEvent qe, QuestEventResult qer) {
            // The amount parameter must be present and boxed as an int, or the cast throws.
            int amount = (int)qe.parameters["amount"]; 

            if(amount > 0) {
                // Clamped at the target: Value 7, TargetValue 10 and amount 5 give 10. Zero or
                // negative amounts leave Value unchanged.
                Value = Mathf.Min(Value + amount, TargetValue);
                qer.dirty = true;
            }

            // Runs even when nothing was added, so any matching event on an already reached or
            // zero target still reports completion.
            if(Value >= TargetValue) {
                qer.dirty = true;
                qer.conditionCompleted = true;
                IsMet = true;
            }
        }

        public override XMLNode ToXML () {
            XMLNode node = base.ToXML ();
            
            node.SetAttribute(ValueKeyAttrName, ValueKey);
            node.SetAttribute(TargetAttrName, TargetValue.ToString());

            return node;
        }

        public override void FromXML(XMLNode node) {
            base.FromXML(node);
            
            ValueKey = node.GetString(ValueKeyAttrName);
            TargetValue = node.GetInteger(TargetAttrName, 0);
        }

        public override XMLNode ToUserXML () {
            XMLNode node = base.ToUserXML ();
            node.SetAttribute(ValueAttrName, Value.ToString());
            return node;
        }

        public override void FromUserXML(XMLNode node) {
            base.FromUserXML(node);
            
            Value = node.GetInteger(ValueAttrName, 0);
        }

        public override string ToString () {
            string str = base.ToString() + this.GetAppendText();
            return str;
        }

        /// <summary>
        /// Progress text is hidden for targets of 0 or 1.
        /// </summary>
        public override string GetAppendText () {
            if(TargetValue > 1) {
                return string.Format(" ({0}/{1})", Value, TargetValue);
            }
            else {
                return string.Empty;
            }
        }
    }
}
