using UnityEngine;

using Item;

namespace InteractionSystem.Triggers
{
    public class TriggerUseQuestItem : Trigger
    {	// Trigger used to validate a quest item when used
        public bool ShowWrongItemDialogue = true;
		
        /// <summary>
        /// Does nothing beyond logging when triggered.
        /// </summary>
        protected override void TriggerImpl( InteractionContext context=null )
        {	
            // Just some informative text
            Debug.Log("Quest item used");
        }
    }
}
