/// <summary>
/// Different modes for determining which room we should transition to.
/// 
/// GoToStartRoom - always go to App.Config.StartRoom - this mode is used when specifying a room goto
/// GotoReturnRoom - go to App.Player.ReturnRoom - this mode is used by most exits going back to previous explorable
/// StayInCurrentRoom - don't leave the current room - this mode is used for when we don't want to load a new first room just to transfer into a battle for example
/// GoToQuickstartRoom - always go to App.Config.QuickstartRoom - this mode is used for picket teleports from cavern01 to New Mysterium Academy
/// </summary>
public enum TransitionRoomMode
{
    /// <summary>
    /// GoToStartRoom is 0, so an unset mode resolves to the start room rather than staying in the
    /// current one.
    /// </summary>
    GoToStartRoom,
    GoToReturnRoom,
    StayInCurrentRoom,
    GoToQuickstartRoom
}
