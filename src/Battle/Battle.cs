namespace Battle
{
    /// <summary>
    /// Flag for pinks attack animation
    /// </summary>
    public enum DamageType
    {
        /// <summary>
        /// Starts at 1, so a zero or unset value matches no member.
        /// </summary>
        Normal = 1,
        Fire,
        Water,
        Electric
    }

    /// <summary>
    /// Bind points where the weapons are attached to the avatars
    /// </summary>
    public enum WeaponBindPoint
    {
        /// <summary>
        /// W_BP_01 has ordinal 0, so each name's number is one above its value; W_BP_05 is 4.
        /// </summary>
        W_BP_01,
        W_BP_02,
        W_BP_03,
        W_BP_04,
        W_BP_05
    }

    /// <summary>
    /// Offsets that determine how much control a spawn point should have over an object after it spawns
    /// </summary>
    public enum MoveType
    {
        MoveToEndPoint = 0,     // Object is no longer part of battle e.g. a dropped weapon or dying enemy
        FollowSpawnPoint,       // Object follows spawn point 
        StayInWorldSpace,       // Object stays in world space
    }

    /// <summary>
    /// Bind points defining the various positions that visual effects can be spawned from on the avatars
    /// </summary>
    public enum AvatarBindPoint
    {
        /// <summary>
        /// Head is 0 and BeneathSlot is 7.
        /// </summary>
        Head = 0,
        Centre,
        Weapon,
        Offhand,
        Alt_BP_A,
        Alt_BP_B,
        Alt_BP_C,
        BeneathSlot
    }
    
    /// <summary>
    /// Logical positions in the battle room where something can be spawned from
    /// </summary>
    public enum WorldBindPoint
    {
        BattleCentre = 0,
        BehindAllies,
        BehindEnemies
    }


    public enum PointParent
    {
        /// <summary>
        /// Self is 0 and is the value of an unset field. World is 8.
        /// </summary>
        Self = 0,
        Other,
        SelfParty,
        OtherParty,
        AllCombatants,
        AllOtherPartyExceptOther,
        AllSelfPartyExceptSelf,
        AllCombatantsExceptSelf,
        World
    }


    /// <summary>
    /// DO NOT CHANGE THE ORDER OF THE ITEMS IN THIS LIST (or renumber... etc.) I T 	W I L L   B R E A K   T H I N G S !
    /// </summary>
    public enum StatusEffectType
    {
        /// <summary>
        /// The numbers are not contiguous: 3 and 10 are unused, 0 is None, and the negative members
        /// sit below 0. Every member has an explicit value, so only renumbering changes stored values.
        /// </summary>
        None = 0,
        HasRage = -3,
        Armour = -2,
        Dodge = -1,
        Burning = 1,
        Stunned = 2,
        Leaking = 4,
        Wetness = 5,
        Confused = 6,
        DefensiveBubble = 7,
        Dizzy = 8,
        Shocked = 9,
        Rage = 11,
        Oily = 12,
        Empowered = 13,
        Stabilised = 14,
        Focus = 15,
        Inferno = 16,
        SteamClean = 17,
        Revenge = 18,
        Unleash = 19,
        Rejuvenation = 20,
    }
}
