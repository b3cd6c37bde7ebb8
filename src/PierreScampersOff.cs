/*
 * When the component starts, it subscribes to the battle's move-selected event. Each time a
 * selected move's target has HealthPercentage below 0.7, pierre speaks a line and moves toward
 * escapePos. The field is hidden from the Inspector, so it is not assigned there.
 */
using UnityEngine;
using Battle;

public class PierreScampersOff : MonoBehaviour {

    [HideInInspector]
    public SimpleNPCPlayer pierre;
    public Transform escapePos;
    private UIBanterPanel panel;
    private UIBanterPanel speechBubble;

	// Use this for initialization
	void Start () {
        Initialisation();
	}
	
    void Initialisation ()
    {
        Subscription();
    }

    void Subscription ()
    {
        BattleRoomLogic.Instance.OnMoveSelected.Subscribe(PierreRejoices);
    }

    void PierreRejoices(OnMoveSelectedDetails details)
    {
        if (details.target.HealthPercentage < 0.7)
        {
            pierre.Speak("Now's my chance!", DialogOptions.Originator.npc);
            pierre.MoveToTarget(escapePos);
        }
        // Logs on every selected move, whether or not the health condition held.
        Debug.Log("CALLED");
    }
}
