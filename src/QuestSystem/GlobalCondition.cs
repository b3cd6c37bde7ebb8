/*
 * Wraps a condition expression evaluated by ConditionManager. Check and every incoming event
 * re-run the expression. The expression is stored as a run text node, and Errors reports problems
 * found when parsing it into a method call.
 */
using UnityEngine;
using DataObjectStore;
using System.Collections.Generic;

namespace QuestSystem {
    public class GlobalCondition : QuestCondition {
        public string conditionString;

        public string ConditionString {
            get { return conditionString;}
            set {
                conditionString = value;
            }
        }

        public override bool Check ()
        {
            return ConditionManager.Instance.CheckConditions(conditionString);
        }

        public override void ProcessEvent (QuestEvent qe, QuestEventResult qer)
        {
            // Runs for every event regardless of type. IsMet is only raised here and never
            // cleared, and qer.dirty is left untouched.
            qer.conditionCompleted = ConditionManager.Instance.CheckConditions(conditionString);

            if(qer.conditionCompleted) {
                this.IsMet = qer.conditionCompleted;
            }
        }

        public override XMLNode ToXML() {
            XMLNode node = base.ToXML();

            node.AddTextNode("run", conditionString);

            return node;
        }

        public override void FromXML(XMLNode node) {
            base.FromXML(node);

            conditionString = node.GetTextNode("run");
        }

        public override List<string> Errors {
            get {
                // Parses the string into a ConditionManager method on each access and returns that
                // method's errors.
                MethodDataObject method = Utils.ConvertStringToMethod<ConditionManager>(conditionString);
                return method.Errors;
            }
        }
    }
}
