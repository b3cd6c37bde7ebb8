using System.Collections.Generic;

/// <summary>
/// Configuration data shared among all stress bots
/// </summary>
public struct StressBotData
{
    public const string ERROR_NOT_RECOGNISED = "ERROR_NOT_RECOGNISED";

    public string roomPrefix;

    public float chatPercent;

    public float roomPercent;

    public GameVersion gameVersion;

    /// <summary>
    /// Stays null until the fetch callback in StressBotManager assigns it.
    /// </summary>
    public List<GameServer> servers;
}
