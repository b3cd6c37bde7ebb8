/*
 * Counts BattleWon events toward the target, one per event, optionally limited to a single room
 * whose key is kept in the definition XML. Unlike the automaton condition, the event key is never
 * compared with ValueKey.
 */
using UnityEngine;
using DataObjectStore;

namespace QuestSystem {
    public class BattlesWonCondition : ValueReachedCondition {
        public const string TypeKey = "BattleWon";
        private const string RoomAttrName = "room";
        public string RoomKey;

        public override void ProcessEvent (QuestEvent qe, QuestEventResult qer) {
            if(qe.Type.Equals(TypeKey)) {
                // Forces the amount to 1 on the shared event object before the room filter, so
                // each win counts once and any later reader of qe also sees 1.
                qe.parameters["amount"] = 1;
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
