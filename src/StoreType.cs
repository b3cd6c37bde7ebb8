/// <summary>
/// Determines where the store was opened from.
/// </summary>
public enum StoreType
{
    /// <summary>
    /// No store is available.
    /// </summary>
	None = -1,

    /// <summary>
    /// Store was opened from the web.
    /// </summary>
	Web,
    
    /// <summary>
    /// Store was opened from within the game.
    /// </summary>
	Game
}
