/*
 * Tracks aether donated toward a target, optionally tied to one region. The region and target
 * belong to the definition XML, and the accumulated Value lives in the per-user XML. DonatedAether
 * events add their amount to Value, which Check and the appended progress text both read.
 */
using UnityEngine;
using DataObjectStore;
using Item;

namespace QuestSystem {
    public class DonatedAetherCondition : QuestCondition {
        private const string RegionKeyAttrName = "regionKey";
        private const string TargetAttrName = "target";
        private const string ValueAttrName = "value";

        public string RegionKey;
        public int TargetValue;
        public int Value;

        public override  bool Check () {
            if(Value >= TargetValue) {
                return true;
            }
            return false;
        }
            
        public override void ProcessEvent(QuestEvent qe, QuestEventResult qer) {
            if(qe.Type.Equals("DonatedAether")) {
                int amount = (int)qe.parameters["amount"];
                string regionKey = qe.Key;

                // Matches when the region keys are equal or either one is empty. An event with no
                // key counts for every region condition, and a condition with no region counts
                // donations anywhere.
                if(qe.Key == RegionKey || string.IsNullOrEmpty(qe.Key) || string.IsNullOrEmpty(RegionKey)) {
                    // Value is not clamped here: 80 plus a donation of 50 toward 100 stores 130
                    // and shows " (130/100)".
                    Value = Value + amount;
                    qer.dirty = true;
                    
                    if(Value >= TargetValue) {
                        qer.conditionCompleted = true;
                        IsMet = true; 
                    }
                }
            }
        }

        public override XMLNode ToXML () {
            XMLNode node = base.ToXML ();
            node.SetAttribute(TargetAttrName, TargetValue.ToString());
            // A null RegionKey is written as an empty string, which FromXML also uses as its
            // default, so "any region" survives the round trip.
            node.SetAttribute(RegionKeyAttrName, RegionKey ?? string.Empty);
            return node;
        }

        public override void FromXML(XMLNode node) {
            base.FromXML(node);

            TargetValue = node.GetInteger(TargetAttrName, 0);
            RegionKey = node.GetString(RegionKeyAttrName, string.Empty);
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
        /// Progress text appears only for targets above 1.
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
