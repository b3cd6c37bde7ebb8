/*
 * Immutable pair of the player's current level and the per-level data returned with it.
 */
using System.Collections.Generic;

public class StatsData
{
    public readonly int CurrentLevel;
    public readonly IEnumerable<CharacterLevelData> LevelData;

    public StatsData(int currentLevel, IEnumerable<CharacterLevelData> levelData)
    {
        CurrentLevel = currentLevel;
        LevelData = levelData;
    }
}
