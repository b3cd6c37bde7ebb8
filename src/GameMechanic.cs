/*
 * Identifies game mechanics such as Aether, Map and Crafting, with None as 0.
 */
using UnityEngine;

public enum GameMechanic
{
    None = 0,
    Aether,
    Telegraph,
    RP,
    Map,
    Academy,
    Crafting,
    CraftingRecipes,
    Wardrobe,
    CodeRedemption,
    GlobalFog,
    PostmansJournal
}
