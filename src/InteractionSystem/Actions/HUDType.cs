namespace InteractionSystem.Actions
{
    /// <summary>
    /// List of different HUD Modes
    /// </summary>
    public enum HUDType
    {
        /// <summary>
        /// Overworld is 0 and the default. These values are independent of HUDMode.
        /// </summary>
        Overworld, // HUD for walking around
        Battle,    // HUD for battles
        Crafting   // HUD for crafting
    }
}
