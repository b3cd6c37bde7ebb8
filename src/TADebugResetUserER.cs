/*
 * Sends the debug request DEBUG_RESET_USER with an episode, given by its enum member name. The
 * result comes from IsResponseOk.
 */
using Sfs2X;
using Sfs2X.Entities.Data;
using System;
using UnityEngine;

public class TADebugResetUserER : TAExtensionRequest<bool>
{
    public TADebugResetUserER(SmartFox sf, Action<bool> onResponse) : base(sf, onResponse)
    {

    }

    protected override string Id
    {
        get { return "DEBUG_RESET_USER"; }
    }

    public void Initialise(EpisodeCode toEpisode)
    {
        // Enum ToString gives the member name, so renaming a member changes what is sent.
        Vars.PutUtfString("episode", toEpisode.ToString());
    }

    protected override bool ProcessResponse(SFSObject evtParams)
    {
        return IsResponseOk(evtParams);
    }
}
