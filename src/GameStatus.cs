/// <summary>
/// List of possible statuses
/// </summary>
public enum GameStatus
{
    /// <summary>
    /// StartingUp is 0, so default(GameStatus) is StartingUp. Values run through connecting and
    /// login up to Ready at 10.
    /// </summary>
    StartingUp,         // Just opened the game
    Disconnected,       // Not Connected to the server (Default)
    Connecting,         // Connecting to the server
    Connected,          // Connected to the server
    LoggingIn,          // Login to the server is in progress
    LoggedIn,           // Login complete
    ChangingRooms,      // Changing to a new room
    FailedToConnect,    // Failed to connect to the server
    NeedsUpdate,        // Not sure yet what this means
    ActivationRequired, // Account is not activated - user needs to follow activation instructions
    Ready               // Ready to use
}
