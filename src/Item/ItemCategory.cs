using Math = System.Math;

namespace Item
{
    /// <summary>
    /// List of all Game Item Categories 
    /// 
    /// These values MUST correspond with the values for itemCategory defined in
    /// atherlight-webservice/logic_tables/enum.js
    /// </summary>
    [System.Flags]
    public enum ItemCategory
    {
        /// <summary>
        /// Each of Clothes through LearningKey is one bit, from 1 to 256, so a mask can hold
        /// several categories.
        /// </summary>
        Clothes  = 1 << 0,  // "Cosmetics like wigs and stuff | Wardrobe items"
        Weapon   = 1 << 1,  // "Weapons like the gauntlets and stuff | ALL KINDS | Craftable"
        BodyPart = 1 << 2,  // "A part of your entire overall avatar - these get mixed and matched to make you look like you | Only things that contribute to overall appearance" 
        Useable  = 1 << 3,  // "Has a thing to do in combat (That you have to click on during combat)"
        Recipe   = 1 << 4,  // "Crafting recipes#### When starting a crafting encounter you will supply this as a quest item"
        Currency = 1 << 5,  // "Dyes - used to customize your appearance"
        Functional = 1 << 6, // "Repollo Heart, etc"
        DyePack = 1 << 7, // "Base set of Dyes - Everyone gets them"
        LearningKey = 1 << 8, // "Can be used in certain Resist Academy Activity LearningMachine's RandomComponents to toggle RandomItems"
        /// <summary>
        /// 4608 is 1&lt;&lt;12 | 1&lt;&lt;9, two bits rather than one. HasFlag(PostmansPage)
        /// therefore needs both bits set.
        /// </summary>
        PostmansPage = 4608  // "Can be used in certain Resist Academy Activity PostmansJournal's RandomComponents to toggle RandomItems"
    }

    // These values MUST correspond with the type column in the database for equipment
    // items. Note that the type column of another category (ie for useables) should NEVER
    // correspond to what are essentially enum values for items like this. This is to say that
    // your combat database should not use the enum types defined here for enemy and player tells
    // or combat effects
    public enum ClothingCategory
    {
        /// <summary>
        /// Implicit values run 0 to 2, so Body is 0. Reordering changes the numbers.
        /// </summary>
        Body,
        Mask,
        Hat
    }

    // These values MUST correspond with the type column in the database for weapon
    // items.
    public enum WeaponCategory
    {
        /// <summary>
        /// Values are Dueling 1, Hammer 2, Pistol 3, Rifle 4 and Gauntlet 5, unlike the
        /// CraftableTypes numbers for the same names.
        /// </summary>
        Dueling = 1,
        Hammer,
        Pistol,
        Rifle,
        Gauntlet    
    }
}

namespace Item
{
    public interface IAetherConsumerMB
    {
        /// <summary>
        /// Both out parameters must be assigned on every return, including when this returns false.
        /// </summary>
        bool TryConsumeAether(float aetherAmount, out float amountLeftover, out bool needToUpdateAether);
    }
}
