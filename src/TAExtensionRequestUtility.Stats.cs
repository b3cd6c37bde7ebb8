/*
 * Asks for the statistics of the player named by username; the answer reaches onResponse as
 * StatsData.
 */
using System;

using Sfs2X;

/// <summary>
/// Player statistics requests of TAExtensionRequestUtility.
/// </summary>
public static partial class TAExtensionRequestUtility
{
    public static bool GetUserStats(SmartFox sf, Action<StatsData> onResponse, string username)
    {
        var request = new TAGetUserStatsER(sf, onResponse);
        request.InitializeData(username);
        return request.Send();
    }
}
