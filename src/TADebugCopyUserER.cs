/*
 * Sends the debug request DEBUG_COPY_CHARACTER with a prefix string and a save flag. Success is
 * the bool from IsResponseOk.
 */
using Sfs2X;
using Sfs2X.Entities.Data;
using System;

public class TADebugCopyUserER : TAExtensionRequest<bool>
{
    public TADebugCopyUserER(SmartFox sf, Action<bool> onResponse) : base(sf, onResponse)
    {
    }

    protected override string Id
    {
        get { return "DEBUG_COPY_CHARACTER"; }
    }

    protected override bool ProcessResponse(SFSObject evtParams)
    {
        return IsResponseOk(evtParams);
    }

    public void InitializeData(bool save, string prefix)
    {
        Vars.PutUtfString("prefix", prefix);
        Vars.PutBool("save", save);
    }
}
