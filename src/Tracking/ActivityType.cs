namespace Tracking
{
    /// <summary>
    /// Unique values used to identify activities for Velmerio Tracking System.
    /// </summary>
    public enum ActivityType
    {
        /// <summary>
        /// Implicit values run from BattleStart 0 to ItemEquip 12. Inserting a member renumbers
        /// those after it.
        /// </summary>
        BattleStart,
        BattleLose,
        BattleFlee,
        ExplorableRoomEnter,
        WalkDistance,
        ItemUse,
        ItemUseFail,
        ItemAcquire,
        PropUse,
        CraftingStart,
        ItemCraft,
        WardrobeStart,
        ItemEquip
    }
}
