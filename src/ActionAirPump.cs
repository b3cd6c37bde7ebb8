/*
 * Abstract action base that finds the scene's AirPumpScript before running, for subclasses.
 */
using UnityEngine;

public abstract class ActionAirPump : InteractionSystem.Actions.Action {
	protected AirPumpScript airPumpScript;

	protected override void PreAction ()
	{
		airPumpScript = FindObjectOfType<AirPumpScript>();
	}
}
