/*
 * Sends the request BATTLE_START_TIMER with no parameters of its own. The reply becomes a bool
 * through IsResponseOk.
 */
using System;
using Sfs2X.Entities.Data;
using Sfs2X;

public class TABattleStartTimerER : TAExtensionRequest<bool>
{
    public TABattleStartTimerER(SmartFox sf, Action<bool> onResponse) : base(sf, onResponse)
    {

    }

    protected override string Id
    {
        get { return "BATTLE_START_TIMER"; }
    }

    protected override bool ProcessResponse(SFSObject evtParams)
    {
        return IsResponseOk(evtParams);
    }
}
