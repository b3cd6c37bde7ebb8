/*
 * Consumes inventory items used on a specific prop in the current explorable room until
 * TargetValue is reached. Only the portion needed is taken from inventory, and the rest of the
 * event's amount is left for other handlers.
 */
using UnityEngine;
using System;
using DataObjectStore;
using Item;

namespace QuestSystem {
    public class ConsumeItemCondition : ConsumeItemBaseCondition {
        private const string ItemKeyAttrName = "itemKey";
        public string ItemKey;

        public override void  ProcessEvent (QuestEvent qe, QuestEventResult qer) {
            // Skipped once satisfied, so a completed condition takes no further items.
            if(!Check() && qe.Type.Equals("UseItemOnProp")) {
                // Prop key is given as roomKey.valueKey or just valueKey
                int amount = (int)qe.parameters["amount"]; 
                string itemKey = (string)qe.parameters["propKey"];

                // Convert to condition value key
                string[] conditionKey = PropKey.Split('.');

                string roomValueKey = string.Empty;
                string valueKey = String.Empty;

                // PropKey "hall.door" targets prop door in room hall. Without a dot, the room is
                // whatever ExplorableRoomLogic currently reports, so only the prop part really
                // filters.
                if(conditionKey.Length >= 2) {
                    roomValueKey = conditionKey[0];
                    valueKey = conditionKey[1];
                }
                else {
                    roomValueKey = ExplorableRoomLogic.instance.RoomConfigKey;
                    
                    valueKey = conditionKey[0];
                }

                // Check if this is the proper room
                bool isThisRoom = false;
                var curRoom = Singleton<GameCore>.Instance.CurrentRoomObject as ExplorableRoomLogic;
                if(curRoom != null && curRoom.RoomConfigKey.Equals(roomValueKey)) {
                    isThisRoom = true;
                }
                // Uses on props in any other room are ignored.
                if(!isThisRoom)
                    return;


                // The event's propKey must equal the prop part, its key must match ItemKey
                // ignoring case, and only positive amounts count.
                if(itemKey == valueKey && qe.Key.Equals(ItemKey, StringComparison.CurrentCultureIgnoreCase) && amount > 0) {
                    int startAmount = Value;
                    // Clamped at the target: with Value 3, TargetValue 5 and amount 4, Value
                    // becomes 5 and finalAmount is 2. Two items are removed and the event amount
                    // is left at 2.
                    Value = Math.Min(Value + amount, TargetValue);
                    int finalAmount = Value - startAmount;
                    // Take off the items from inventory
                    ItemManager.Instance.AddItem(ItemKey, -finalAmount);
                    // Writes back the unused remainder, so other conditions handling the same
                    // event see only what was not consumed.
                    qe.parameters["amount"] = Math.Max(amount - finalAmount, 0);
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
            
            node.SetAttribute(ItemKeyAttrName, ItemKey);

            return node;
        }

        public override void FromXML(XMLNode node) {
            base.FromXML(node);

            ItemKey = node.GetString(ItemKeyAttrName);
        }
    }
}
