/*
 * When triggered with ConsumeAether set, lowers the player's CUR_Aether count by AmountNeeded and
 * sends an AetherUsed quest event carrying that amount. The context argument is not read.
 */
using UnityEngine;

using Item;
using QuestSystem;

namespace InteractionSystem.Triggers
{
    public class TriggerUseAether : Trigger
    {
        public bool ConsumeAether = true;
        public int AmountNeeded = 1;

        protected override void TriggerImpl( InteractionContext context )
        {   
            
            Debug.Log("TRIGGER IMPL called for Use Aether " + AmountNeeded);
            // If we have an Aether, check number
            if (ConsumeAether)
            {
                // Player has at least one of the Aether
                UserItem aether = ItemManager.Instance.GetUserItem("CUR_Aether");
                if (aether != null)
                {
                    // UpdateItem receives the new absolute count rather than a change: with 5 held
                    // and AmountNeeded 1, it gets 4. When GetUserItem returns null, nothing is
                    // consumed and no event is sent.
                    int targetValue = aether.Count - AmountNeeded;
                    ItemManager.Instance.UpdateItem("CUR_Aether", targetValue);

                    QuestEvent questEvent = new QuestEvent("AetherUsed", null);
                    questEvent.parameters["amount"] = AmountNeeded;

                    QuestManager.Instance.ProcessEvent(questEvent);
                }
            }
            return;
        }
    }
}
