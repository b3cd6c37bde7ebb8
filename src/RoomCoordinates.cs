/*
 * Plain data holder for a world position plus a room name and two room keys.
 */
using UnityEngine;

public class RoomCoordinates
{
    public Vector3 Position;
    public string RoomName;
    public string ConfigRoomKey;
    public string InstanceKey;
}
