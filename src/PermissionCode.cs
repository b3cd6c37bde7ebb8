/*
 * Permission string constants and a conversion from a user's permission string to the highest
 * episode it grants.
 */
using System;

public static class PermissionCode
{
    public const string Moderator = "USMDTL";
    public const string Chat = "CANCHT";
    public const string AllEpisodes = "LIFEPASS";

    public const string Prologue = "EP00";
    public const string Episode01_A = "EP01_A";
    public const string Episode01_B = "EP01_B";
    public const string Episode02_A = "EP02_A";
    public const string Episode02_B = "EP02_B";
    public const string Episode03 = "EP03";
    public const string Episode04 = "EP04";

    private const string HighestEpisode = PermissionCode.Episode04;

    public static EpisodeCode ToEpisodeCode(string permissions)
    {
        if (string.IsNullOrEmpty(permissions))
        {
            return EpisodeCode.None;
        }

        // LIFEPASS replaces the whole string with EP04, so it maps straight to the top episode.
        if (permissions.Contains(AllEpisodes))
            permissions = HighestEpisode;
        // Checks run from highest to lowest by substring, so the first hit wins:
        // CANCHT,EP01_A,EP02_A returns EP02_A.
        if (permissions.Contains(HighestEpisode))
            return EpisodeCode.EP04;
        if (permissions.Contains(Episode03))
            return EpisodeCode.EP03;
        if (permissions.Contains(Episode02_B))
            return EpisodeCode.EP02_B;
        if (permissions.Contains(Episode02_A))
            return EpisodeCode.EP02_A;
        if (permissions.Contains(Episode01_B))
            return EpisodeCode.EP01_B;
        if (permissions.Contains(Episode01_A))
            return EpisodeCode.EP01_A;
        if (permissions.Contains(Prologue))
            return EpisodeCode.EP00;

        // Strings holding only non-episode permissions, such as CANCHT, give None.
        return EpisodeCode.None;
    }
}
