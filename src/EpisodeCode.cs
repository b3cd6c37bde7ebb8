/// <summary>
/// List of all Episode Codes
/// </summary>
public enum EpisodeCode
{
    /// <summary>
    /// None is 0, so an unset code reads as None. EP00 is 1.
    /// </summary>
    None = 0,
    EP00,
    EP01_A,
    EP01_B,
    EP02_A,
    EP02_B,
    EP03,
    EP04
}
