/// <summary>
/// List of all components that can be crafted with their associated enum value assigned in the DabatabaseSchema.xls. These must match the enum in atherlight-webservice/logic_tables/enum.js
/// </summary>
public enum CraftableTypes
{
    /// <summary>
    /// Explicit numbers pin each value. Reordering lines keeps them; renumbering does not.
    /// </summary>
    Hat = 0,
    Head = 1,
    Useable = 2,
    Functional = 3,
    Mask = 4,
    Hammer = 5,
    Gauntlet = 6,
    Dueling = 7,
    Rifle = 8,
    Pistol = 9,
}
