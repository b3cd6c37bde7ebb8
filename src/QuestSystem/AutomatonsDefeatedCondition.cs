/*
 * Advances a counted target from AutoDefeated events whose key matches ValueKey. A room attribute
 * can limit counting to a single room, and that attribute is saved and loaded alongside the base
 * definition XML.
 */
using UnityEngine;
using DataObjectStore;

namespace QuestSystem {
    public class AutomatonsDefeatedCondition : ValueReachedCondition {
        public const string TypeKey = "AutoDefeated";
        private const string RoomAttrName = "room";
        public string RoomKey;

        public override void ProcessEvent (QuestEvent qe, QuestEventResult qer) {
            if(qe.Type.Equals(TypeKey) && ValueKey.Equals(qe.Key)) {
                // An empty RoomKey accepts defeats in any room; otherwise the event must carry a
                // room parameter equal to RoomKey.
                if(string.IsNullOrEmpty(RoomKey) || (qe.parameters.ContainsKey(RoomAttrName) && qe.parameters[RoomAttrName].Equals(RoomKey))) {
                    UpdateAmount(qe, qer);
                }
            }
        }

        public override XMLNode ToXML () {
            XMLNode node = base.ToXML ();

            node.SetAttribute(RoomAttrName, RoomKey);

            return node;
        }

        public override void FromXML(XMLNode node) {
            base.FromXML(node);

            RoomKey = node.GetString(RoomAttrName);
        }
    }
}
