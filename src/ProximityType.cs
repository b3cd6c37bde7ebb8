/// <summary>
/// Determines whats going on in relation to the trigger.
/// Are they entering, exiting, or staying in it right 
/// when we care about it?
/// </summary>
public enum ProximityType
{
    /// <summary>
    /// Enter is 0, the default of an unset field. Exit is 1 and Stay is 2.
    /// </summary>
    Enter,
    Exit,
    Stay
}
