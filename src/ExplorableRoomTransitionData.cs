using UnityEngine;

/// <summary>
/// Where an explorable room transition goes: the room, the server room that hosts it, and where the
/// player appears in it. A spawn point key names a spawn point of the room; the key "custom" (or
/// none) places the player at SpawnPosition instead.
/// </summary>
public class ExplorableRoomTransitionData
{
    public const string CustomSpawnPointKey = "custom";

    public string RoomKey { get; private set; }
    public string SpawnPointKey { get; private set; }
    public Vector3 SpawnPosition { get; private set; }
    public bool IsInstance { get; private set; }

    // The room's server room; an instance has its own, other rooms share the room key
    public string ServerRoomName { get; private set; }

    // Which room configuration the server sends for this room
    public string RoomConfigKey { get; private set; }

    /// <summary>
    /// Spawns at a named spawn point. Empty names fall back to the room key.
    /// </summary>
    public ExplorableRoomTransitionData(string roomKey, string spawnPointKey, bool isInstance, string serverRoomName, string roomConfigKey)
    {
        RoomKey = roomKey;
        SpawnPointKey = spawnPointKey;
        SpawnPosition = Vector3.zero;
        IsInstance = isInstance;
        ServerRoomName = string.IsNullOrEmpty(serverRoomName) ? roomKey : serverRoomName;
        RoomConfigKey = string.IsNullOrEmpty(roomConfigKey) ? roomKey : roomConfigKey;
    }

    /// <summary>
    /// Spawns at a position, such as the spot a battle was started from. With usePosition false
    /// the room's default spawn point is used and the position is kept only for later.
    /// </summary>
    public ExplorableRoomTransitionData(string roomKey, Vector3 spawnPosition, bool isInstance, bool usePosition, string serverRoomName, string roomConfigKey)
        : this(roomKey, usePosition ? CustomSpawnPointKey : "defaultSpawn", isInstance, serverRoomName, roomConfigKey)
    {
        SpawnPosition = spawnPosition;
    }

    public void SetSpawnPosition(Vector3 position)
    {
        SpawnPosition = position;
        SpawnPointKey = CustomSpawnPointKey;
    }

    public ExplorableRoomTransitionData Copy()
    {
        return (ExplorableRoomTransitionData)MemberwiseClone();
    }

    public override string ToString()
    {
        return "room=" + RoomKey + " spawn=" + SpawnPointKey + "@" + SpawnPosition + " server room=" + ServerRoomName
            + " config=" + RoomConfigKey + (IsInstance ? " (instance)" : "");
    }
}
