/*
 * Sends the server extension request BATTLE_AETHER_HEAL with a battle room's name and the heal
 * data as a nested object. Success comes back as a bool through IsResponseOk.
 */
using Battle;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using System;

public class TABattleAetherHealER : TAExtensionRequest<bool>
{
    public TABattleAetherHealER(SmartFox sf, Action<bool> onResponse) : base(sf, onResponse)
    {

    }

    public void InitializeData(SFSRoom room, BattleHealRequestData data)
    {
        // A null room or null data leaves Vars without room and data entries.
        if (room == null)
            return;
        if (data == null)
            return;

        Vars.PutUtfString("room", room.Name);
        Vars.PutSFSObject("data", data.ToSFSObject());
    }

    protected override string Id
    {
        get { return "BATTLE_AETHER_HEAL";  }
    }

    protected override bool ProcessResponse(SFSObject evtParams)
    {
        return IsResponseOk(evtParams);
    }
}
