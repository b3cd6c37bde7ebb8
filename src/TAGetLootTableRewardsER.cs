/*
 * Requests rewards from a loot table key a given number of times. It adds the reward items to the
 * local inventory through ItemManager and returns both item lists. Item keys and quantities arrive
 * as parallel arrays, such as REWARDS with REWARDSQUANTITY. firstTimeItemsAdded holds the keys
 * that ItemManager reports back.
 */
using Item;
using Sfs2X;
using Sfs2X.Entities.Data;
using System;

public class LootTableRewardsResponse
{
    public string[] rewardItemKeys;
    public int[] rewardQuantities;
    public string[] otherItemKeys;
    public int[] otherItemQuantities;
    /// <summary>
    /// Filled from ItemManager's return value; stays null when that value is null.
    /// </summary>
    public string[] firstTimeItemsAdded;
}

public class TAGetLootTableRewardsER : TAExtensionRequest<LootTableRewardsResponse>
{
    public TAGetLootTableRewardsER(SmartFox sf, Action<LootTableRewardsResponse> onResponse) : base(sf, onResponse)
    {

    }

    protected override string Id
    {
        get { return "GET_LOOT_TABLE_REWARDS"; }
    }

    public void InitializeData(string lootTableKey, int numberToGet)
    {
        Vars.PutUtfString("key", lootTableKey);
        Vars.PutInt("count", numberToGet);
    }

    protected override LootTableRewardsResponse ProcessResponse(SFSObject evtParams)
    {
        LootTableRewardsResponse response = new LootTableRewardsResponse();
        response.rewardItemKeys = evtParams.GetUtfStringArray("REWARDS");
        response.rewardQuantities = evtParams.GetIntArray("REWARDSQUANTITY");
        response.otherItemKeys = evtParams.GetUtfStringArray("OTHERITEMS");
        response.otherItemQuantities = evtParams.GetIntArray("OTHERITEMSQUANTITY");

        // Without reward keys the whole response is null, even if other items arrived, and nothing
        // is added locally.
        if (response.rewardItemKeys == null)
        {
            return null;
        }

        // Add up the items we now have quantities for.
        var addedKeys = ItemManager.Instance.AddItemsLocallyFromServerUpdate(response.rewardItemKeys, response.rewardQuantities);
        if (addedKeys != null)
        {
            response.firstTimeItemsAdded = addedKeys.ToArray();
        }

        return response;
    }
}
