using UnityEngine;
using QuestSystem;

namespace InteractionSystem.Actions
{
	/// <summary>
	/// The talk of an NPC prop (a prop whose key starts with "NPC", with its AIPlayer): the dialogue
	/// the quest manager picks for the NPC (a quest offer, a quest's line or the NPC's own), shown as
	/// a foreground banter over the NPC.
	/// </summary>
	public class ActionTalkToNpc : Action
	{
		protected override void DoActionImpl(InteractionContext context)
		{
			Prop prop = context.prop;
			AIPlayer npc = prop.Npc;
			if (npc == null)
			{
				Debug.LogError("[Action] " + prop.propKey + " is not an NPC");
				return;
			}

			ExeQ.ExecutionGraph graph = QuestManager.Instance.GetNpcDialogue(prop.propKey);
			UIGamePanelManager.Instance.BeginBanter(graph, npc.SpeechPoint ?? npc.transform, npc.avatar, UIDialog.DialogType.Foreground, prop.propKey, new DialogOptions());
		}
	}
}
