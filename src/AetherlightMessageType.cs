/// <summary>
/// Used by the aetherlight messaging system to categorise how important a message is
/// </summary>
public enum AetherlightMessageType
{
    /// <summary>
    /// Ordinals run 0 to 3 in rising severity. Inserting a member shifts the later values.
    /// </summary>
    Info,       // General messages; inform the user that something is going on with the system
    Warning,    // Warnings; something about to happen that the user should be prepared for (E.g. System shutdown)
    MinorError, // Minor error; user probably used an API incorrectly
    MajorError  // Major error; something broke default behaviour
}
