using EvleNex;
using Sfs2X;
using Sfs2X.Entities.Data;
using UnityEngine;

public class TAUnlockRAChapterER : TAExtensionRequest<bool>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TAUnlockRAChapterER"/> class.
    /// </summary>
    /// <param name="sf">Smart Fox instance.</param>
    /// <param name="onResponse">On response.</param>
    public TAUnlockRAChapterER(SmartFox sf, System.Action<bool> onResponse)
        : base(sf, onResponse)
    {
    }

    #region Implementation overrides

    /// <summary>
    /// Initializes the data.
    /// </summary>
    /// <param name="chapterKey">Chapter key.</param>
    public void InitializeData(string chapterKey)
    {
        // Chapter to unlock, sent under the lowercase key parameter shared by the academy
        // requests.
        Vars.PutUtfString("key", chapterKey);
    }

    /// <summary>
    /// Gets the unique ID to represent this request.
    /// </summary>
    protected override string Id
    {
        get { return "UNLOCK_RA_CHAPTER"; }
    }

    /// <summary>
    /// Processes the response sent by the server initiated by this request.
    /// </summary>
    /// <param name="evtParams">Event parameters.</param>
    protected override bool ProcessResponse(SFSObject evtParams)
    {
        // True only when the server reports success; no other reply data is read.
        return IsResponseOk(evtParams);
    }

    #endregion
}
