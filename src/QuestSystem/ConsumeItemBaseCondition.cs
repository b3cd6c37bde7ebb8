/*
 * Holds shared state for conditions that complete once enough of something has been used on a
 * prop. The prop key and target come from the definition XML, while the progress Value is saved
 * separately in the per-user XML. Subclasses handle events that raise Value, and Check and the
 * counter text read it.
 */
using UnityEngine;
using DataObjectStore;

namespace QuestSystem {
    public class ConsumeItemBaseCondition : QuestCondition {
        private const string PropKeyAttrName = "propKey";
        private const string TargetAttrName = "target";
        private const string ValueAttrName = "value";

        public string PropKey;
        public int TargetValue;
        public int Value;

        public override  bool Check () {
            if(Value >= TargetValue) {
                return true;
            }
            return false;
        }
            

        public override XMLNode ToXML () {
            XMLNode node = base.ToXML ();
            
            node.SetAttribute(PropKeyAttrName, PropKey);
            node.SetAttribute(TargetAttrName, TargetValue.ToString());

            return node;
        }

        public override void FromXML(XMLNode node) {
            base.FromXML(node);

            PropKey = node.GetString(PropKeyAttrName);
            TargetValue = node.GetInteger(TargetAttrName, 0);
        }

        /// <summary>
        /// Only progress is written to the per-user XML; the prop key and target go through ToXML.
        /// </summary>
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
            string str = base.ToString();

            // Targets of 0 or 1 show no counter; Value 2 of TargetValue 5 appends " (2/5)".
            if(TargetValue > 1) {
                str += " " + GetCounterText();
            }
            return str;
        }

        public string GetCounterText() {
            return string.Format("({0}/{1})", Value, TargetValue);
        }
    }
}
