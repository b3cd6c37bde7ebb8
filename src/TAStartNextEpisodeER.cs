using Sfs2X;
using Sfs2X.Entities.Data;
using UnityEngine;

/// <summary>
/// Sends no parameters of its own; the callback learns only whether the server reported success.
/// </summary>
public class TAStartNextEpisodeER : TAExtensionRequest<bool>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TAStartNextEpisodeER"/> class.
    /// </summary>
    /// <param name="sf">Smart Fox instance.</param>
    /// <param name="onResponse">On response.</param>
    public TAStartNextEpisodeER(SmartFox sf, System.Action<bool> onResponse)
        : base(sf, onResponse)
    {
    }

    #region Implementation overrides

    /// <summary>
    /// Gets the unique ID to represent this request.
    /// </summary>
    protected override string Id
    {
        get { return "START_NEXT_EPISODE"; }
    }

    /// <summary>
    /// Processes the response sent by the server initiated by this request.
    /// </summary>
    /// <param name="evtParams">Event parameters.</param>
    protected override bool ProcessResponse(SFSObject evtParams)
    {
        return IsResponseOk(evtParams);
    }

    #endregion
}
