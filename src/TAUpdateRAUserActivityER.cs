using EvleNex;
using Sfs2X;
using Sfs2X.Entities.Data;
using UnityEngine;

public class TAUpdateRAUserActivityER : TAExtensionRequest<bool>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TAUpdateRAUserActivityER"/> class.
    /// </summary>
    /// <param name="sf">Smart Fox instance.</param>
    /// <param name="onResponse">On response.</param>
    public TAUpdateRAUserActivityER(SmartFox sf, System.Action<bool> onResponse)
        : base(sf, onResponse)
    {
    }

    #region Implementation overrides

    /// <summary>
    /// Initializes the data.
    /// </summary>
    /// <param name="userActivity">User activity.</param>
    public void InitializeData(UserActivityData userActivity)
    {
        // A null activity leaves userActivity unset instead of sending an empty object.
        if (userActivity != null)
        {
            Vars.PutSFSObject("userActivity", userActivity.ToSFSObject());
        }
    }

    /// <summary>
    /// Gets the unique ID to represent this request.
    /// </summary>
    protected override string Id
    {
        get { return "UPDATE_RA_USER_ACTIVITY"; }
    }

    /// <summary>
    /// Processes the response sent by the server initiated by this request.
    /// </summary>
    /// <param name="evtParams">Event parameters.</param>
    protected override bool ProcessResponse(SFSObject evtParams)
    {
        // Only the success flag is returned; the updated activity is not read back.
        return IsResponseOk(evtParams);
    }

    #endregion
}
