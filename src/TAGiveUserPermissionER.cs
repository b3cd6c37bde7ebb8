using Sfs2X;
using Sfs2X.Entities.Data;
using UnityEngine;

public class TAGiveUserPermissionER : TAExtensionRequest<bool>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TAGiveUserPermissionER"/> class.
    /// </summary>
    /// <param name="sf">Smart Fox instance.</param>
    /// <param name="onResponse">On response.</param>
    public TAGiveUserPermissionER(SmartFox sf, System.Action<bool> onResponse)
        : base(sf, onResponse)
    {
    }

    public void Initialize(string[] permissionCodes)
    {
        // All permission codes go in one call as the codes string array.
        Vars.PutUtfStringArray("codes", permissionCodes);
    }

    protected override string Id
    {
        get { return "GIVE_USER_PERMISSION"; }
    }

    protected override bool ProcessResponse(SFSObject evtParams)
    {
        // Only the success flag is returned; no other reply data is read.
        return IsResponseOk(evtParams);
    }
}
