using UnityEngine;

namespace InteractionSystem.Triggers
{
	/// <summary>
	/// Fired when the player walks up to the prop and clicks it with no item selected.
	/// </summary>
	public class TriggerInteract : Trigger
	{
	}
}
