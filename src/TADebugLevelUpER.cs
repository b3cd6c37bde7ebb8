/*
 * Sends the debug request DEBUG_LEVEL_UP with the target level as the integer parameter levelId.
 * The result comes from IsResponseOk.
 */
using Sfs2X;
using Sfs2X.Entities.Data;
using System;

public class TADebugLevelUpER : TAExtensionRequest<bool>
{
    public TADebugLevelUpER(SmartFox sf, Action<bool> onResponse) : base(sf, onResponse)
    {

    }

    public void InitializeData(int newLevel)
    {
        Vars.PutInt("levelId", newLevel);
    }

    protected override string Id
    {
        get { return "DEBUG_LEVEL_UP"; }
    }

    protected override bool ProcessResponse(SFSObject evtParams)
    {
        return IsResponseOk(evtParams);
    }
}
