using Sfs2X.Core;

public interface IRoom
{
    /// <summary>
    /// Should we supress side quests from showing up in this room?
    /// </summary>
    bool SupressSideQuests { get; }

    // Unique key for the room: typically name of the scene
    string RoomKey { get; }

    // Name that wil be show to user
    string DisplayedName { get; }

    /// <summary>
    /// Is the room ready to allow the player to move?
    /// </summary>
    bool IsReady { get; }

    /// <summary>
    /// Each handler receives the SmartFox BaseEvent as dispatched, so implementations read the
    /// event's own Params.
    /// </summary>
    void OnObjectMessage(BaseEvent evt);

    void OnConnectionLost(BaseEvent evt);

    void OnUserVariableUpdate(BaseEvent evt);

    void OnRoomVariableUpdate(BaseEvent evt);

    void OnUserEnterRoom(BaseEvent evt);

    void OnUserExitRoom(BaseEvent evt);

    void OnUserChat(BaseEvent evt);

    /// <summary>
    /// Lock/unlock player movement
    /// </summary>
    void SetPlayerLock(bool locked);

    /// <summary>
    /// Unlock player movement whatever the reason it was locked for
    /// </summary>
    void ForcePlayerUnlock();
}
