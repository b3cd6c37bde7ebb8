/// <summary>
/// List of different display modes.
/// </summary>
public enum HUDMode
{
    /// <summary>
    /// Implicit values run 0 to 8 with Explorable as the default. Adding at the end keeps earlier
    /// values; inserting shifts them.
    /// </summary>
    Explorable,         // Standard state of the HUD for walking around the world, interacting with things... etc.
    Battle,             // Everything that gets displayed when we are in PVE combat
    Crafting,           // Everything that gets displayed when we are in the crafting booth
    EvleNex,  // Everything that gets displayed when we are doing a EvleNex Activity
    Customization,      // Everything that gets displayed when we are in the customization room
    MissionBoard,       // The UI state when we are at the mission board having a relaxed conversation with Rudi
    Hidden,             // NOTE: This is kind of a lie, used for disabling foreground UI elements for a screenshot
    Map,
    QuestViewer,
}
