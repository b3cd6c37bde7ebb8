/*
 * Completes when the player is in a given room, found either by checking the current room directly
 * or by receiving a RoomEntered event with that room's key. The room key is stored in a room
 * attribute.
 */
using UnityEngine;
using DataObjectStore;
using Map;

namespace QuestSystem {
    public class RoomEnteredCondition : QuestCondition {
        public const string TypeKey = "RoomEntered";

        public string RoomKey;

        public override bool Check() {
            // False while GameCore has not been created or no room is loaded.
            if(Singleton<GameCore>.IsCreated && Singleton<GameCore>.Instance.CurrentRoomObject != null && Singleton<GameCore>.Instance.CurrentRoomObject.RoomKey.Equals(RoomKey)) {
                return true;
            }
            return false;
        }

        public override void ProcessEvent(QuestEvent qe, QuestEventResult qer) {
            if(qe.Type.Equals(TypeKey) && qe.Key.Equals(RoomKey)) {
                IsMet = true;
                qer.dirty = true;
                qer.conditionCompleted = true;
            }
        }

        public override XMLNode ToXML () {
            XMLNode node = base.ToXML ();

            node.SetAttribute("room", RoomKey);

            return node;
        }

        public override void FromXML(XMLNode node) {
            base.FromXML(node);

            RoomKey = node.GetAttribute("room");
        }
    }
}
