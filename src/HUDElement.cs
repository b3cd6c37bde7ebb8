/// <summary>
/// List of all visual elements of the UI
/// </summary>
public enum HUDElement
{
    None,
    Communicator,   // The huge defined virtual name of the guy who yells the tutorial dialog
    MenuItems,      // The flat bar at the top of the screen after clicking on the menu button
    QuestIcons,     // The Words quest (Scroll) icons on the wall
    InventoryBar,   // The inventory bar at the top right of the screen
    Aether,         // The AETHER bar
    /// <summary>
    /// The explicit 7 skips 6. Crafting and the later members continue from 8, while InventoryBar
    /// is 4 and Aether is 5.
    /// </summary>
    Map = 7,          // The Map button
    Crafting,       // The crafting button
    Settings,       // The Settings button
    Wardrobe,       // The Wardrobe button
    MenuButton,     // The hamburger menu button
    Acadamy,        // The EvleNex button
    RP,             // The RP button
    FeedbackButton, // Feedback Button on the Menu
    LevelTransitionCount,
    /// <summary>
    /// EmoteButton is 16 and ChatButton is 17, following LevelTransitionCount at 15.
    /// </summary>
    EmoteButton,
    ChatButton
}
