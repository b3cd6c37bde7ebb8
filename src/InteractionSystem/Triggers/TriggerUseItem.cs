/*
 * When triggered with ConsumeItem set, removes AmountNeeded of the item carried in the interaction
 * context and plays the give-item sound. Without an item in the context, it logs an error instead.
 */
using UnityEngine;

using Item;

namespace InteractionSystem.Triggers
{
	public class TriggerUseItem : Trigger
	{
		public bool TakeVariable = true;
		public string ItemKey;
		public int AmountNeeded = 1;
		public bool ConsumeItem = false;
		public bool ShowWrongItemDialogue = true;
		public string ItemTag = null;
		
		protected override void TriggerImpl( InteractionContext context=null )
		{	
			
			Debug.Log("TRIGGER IMPL called" + ItemKey);
			// If we have an item, check number
			if (ConsumeItem)
			{
				if( context != null && context.item != null )
				{
					// The item to consume comes from the context's item key, not the ItemKey
					// field, and is removed by adding a negative amount.
					ItemManager.Instance.AddItem( context.item.ItemKey, -AmountNeeded );
					AR_AudioManager.Instance.PlayUIAudio( "GiveItem", string.Empty, false, 0.0f );
				}
				else
				{
					Debug.LogError( "Null item context, don't know which item to consume" );
				}
			}
		}
	}	
}
