/*
 * Drives a creature that cycles around the local player. It waits in the sky, drops to a random
 * spot near the player, turns to face away from it for a while, then flies back up. Each state is
 * timed from the last SwitchBehaviour call, and Update does nothing until a target transform is
 * set.
 */
using UnityEngine;

public class RuachPlayer : MonoBehaviour {
    public enum BehaviousState {InSky, Landing, Idle, FlyingUp};
    public BehaviousState behaviour = BehaviousState.Idle;

    public Transform target;
    public Vector3 landPos;

    float stateTime;
    /// <summary>
    /// Seconds spent in the current state; stateTime starts at 0, so the first state counts from
    /// scene start.
    /// </summary>
    float currentStateLength { get {return Time.time - stateTime;}}

    // Use this for initialization
    void Start () {
        if(ExplorableRoomLogic.instance) {
            target = ExplorableRoomLogic.instance.localPlayer.transform;
        }
    }

    // Update is called once per frame
    void Update () {
        if(target == null) return;
        if(behaviour == BehaviousState.InSky) {
            // After a second in the sky, picks a point 5 units from the target in a random
            // horizontal direction, snaps it to the nearest point on the active A* graph, and
            // places the creature 100 units above it.
            if(currentStateLength > 1.0f && ExplorableRoomLogic.instance) {
                Vector2 randPos = Random.insideUnitCircle.normalized;
                landPos = AstarPath.active.GetNearest(target.position + new Vector3(randPos.x, 0, randPos.y)*5).clampedPosition;

                SwitchBehaviour(BehaviousState.Landing);
                transform.position = landPos + Vector3.up * 100;
            }

        }
        else if(behaviour == BehaviousState.Idle) {
            // Lerping by Time.deltaTime eases toward the facing a little each frame instead of
            // reaching it at a fixed time.
            transform.rotation = Quaternion.Lerp(
                transform.rotation,
                Quaternion.LookRotation(transform.position - target.position),
                Time.deltaTime
                );

            if(currentStateLength > 2.0f) {
                SwitchBehaviour(BehaviousState.FlyingUp);
            }
        }
        else if(behaviour == BehaviousState.Landing) {
            transform.position = Vector3.Lerp(transform.position, landPos, Time.deltaTime);

            // Each frame covers a fraction of the remaining distance, so the descent slows near
            // the ground and ends on the 0.01 threshold.
            if(Vector3.Distance(transform.position, landPos) < 0.01f) {
                SwitchBehaviour(BehaviousState.Idle);
            }
        }
        else if(behaviour == BehaviousState.FlyingUp) {
            Vector3 skyPos = landPos + Vector3.up * 100;
            // Interpolation factor is elapsed seconds times 0.1, so the climb to 100 units above
            // landPos takes about 10 seconds; InSky begins once within 1 unit of the top.
            transform.position = Vector3.Slerp(landPos, skyPos, currentStateLength * 0.1f);

            if(Vector3.Distance(transform.position, skyPos) < 1f) {
                SwitchBehaviour(BehaviousState.InSky);
            }
        }
    }

    void SwitchBehaviour(BehaviousState state) {
        behaviour = state;
        stateTime = Time.time;
    }
}
