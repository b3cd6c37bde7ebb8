using Battle;
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using UnityEngine;

public class TASelectBattleMoveER : TAExtensionRequest<ISFSObject>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TASelectBattleMoveER"/> class.
    /// </summary>
    /// <param name="sf">Smart Fox instance.</param>
    /// <param name="onResponse">On response.</param>
    public TASelectBattleMoveER(SmartFox sf, System.Action<ISFSObject> onResponse)
        : base(sf, onResponse)
    {
    }

    /// <summary>
    /// Initializes the data.
    /// </summary>
    /// <param name="room">Room.</param>
    /// <param name="data">Data.</param>
    public void InitializeData(SFSRoom room, BattleMoveRequestData data)
    {
        // Both room and move data are needed; if either is null no parameters are set.
        if (room == null || data == null)
        {
            return;
        }

        // The room is sent by name, and the move as the object its ToSFSObject builds.
        Vars.PutUtfString("room", room.Name);
        Vars.PutSFSObject("data", data.ToSFSObject());
    }

    #region Implementation overrides
    /// <summary>
    /// Gets the unique ID to represent this request.
    /// </summary>
    protected override string Id
    {
        get { return "SELECT_BATTLE_MOVE"; }
    }

    /// <summary>
    /// Processes the response sent by the server initiated by this request.
    /// </summary>
    /// <param name="evtParams">Evt parameters.</param>
    protected override ISFSObject ProcessResponse(SFSObject evtParams)
    {
        if (!IsResponseOk(evtParams))
        {
            return null;
        }

        // The pcs object is passed on unparsed; failure gives null.
        return evtParams.GetSFSObject("pcs");
    }
    #endregion
}
