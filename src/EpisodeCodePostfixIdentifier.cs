/// <summary>
/// Episode code suffix: either none or one of the A and B variants.
/// </summary>
public enum EpisodeCodePostfixIdentifier
{
    None = 0,
    A,
    B
}
