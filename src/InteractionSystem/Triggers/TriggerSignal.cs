using UnityEngine;

namespace InteractionSystem.Triggers
{
	/// <summary>
	/// Fired when a signal of this name is sent to the room (see ActionSendSignal).
	/// </summary>
	public class TriggerSignal : Trigger
	{
		public string signalName;
	}
}
