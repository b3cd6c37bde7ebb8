/*
 * Sends the request INIT_BATTLE_ROOM with a mob's key, type key and room key. Success comes back
 * through IsResponseOk.
 */
using Battle;
using Sfs2X;
using Sfs2X.Entities.Data;
using System;

public class TAInitialiseBattleRoomER : TAExtensionRequest<bool>
{
    public TAInitialiseBattleRoomER(SmartFox sf, Action<bool> onResponse) : base(sf, onResponse)
    {

    }

    public void InitializeData(MobData data)
    {
        // data must be non-null. Unlike the room-based requests, this one has no null check.
        Vars.PutUtfString("mobKey", data.Key);
        Vars.PutUtfString("mobTypeKey", data.TypeKey);
        Vars.PutUtfString("mobRoomKey", data.RoomKey);
    }

    protected override string Id
    {
        get { return "INIT_BATTLE_ROOM"; }
    }

    protected override bool ProcessResponse(SFSObject evtParams)
    {
        return IsResponseOk(evtParams);
    }
}
