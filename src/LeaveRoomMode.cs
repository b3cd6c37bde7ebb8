/// <summary>
/// Different modes for leaving rooms with the game.
/// 
/// DontLeaveAnyRoom - doesn't leave any rooms - this mode might be used during session negotiation when we haven't logged in yet for example
/// LeaveAllRooms - leaves all rooms - this mode is used when the user logs out for example
/// LeaveLastEnteredRoom - leaves just the last room the user entered
/// LeaveAllButLastEnteredRoom - leaves all rooms except the last room the user entered
/// </summary>
public enum LeaveRoomMode
{
    /// <summary>
    /// DontLeaveAnyRoom is 0, so a field left unset leaves no rooms.
    /// </summary>
    DontLeaveAnyRoom,
    LeaveAllRooms,
    LeaveLastEnteredRoom,
    LeaveAllButLastEnteredRoom
}
