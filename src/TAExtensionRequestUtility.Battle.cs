using System;

using Battle;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;

/// <summary>
/// Battle and reward requests of TAExtensionRequestUtility.
/// </summary>
public static partial class TAExtensionRequestUtility
{
    /// <summary>
    /// The request names the battle room itself, so it goes to the zone like the others.
    /// </summary>
    public static bool SelectBattleMove(SmartFox sf, Action<ISFSObject> onResponse, SFSRoom battleRoom, BattleMoveRequestData move)
    {
        var request = new TASelectBattleMoveER(sf, onResponse);
        request.InitializeData(battleRoom, move);
        return request.Send();
    }

    public static bool GetLootTableRewards(SmartFox sf, Action<LootTableRewardsResponse> onResponse, string lootTableKey, int numberToGet)
    {
        var request = new TAGetLootTableRewardsER(sf, onResponse);
        request.InitializeData(lootTableKey, numberToGet);
        return request.Send();
    }
}
