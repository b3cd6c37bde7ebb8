using EvleNex;
using Sfs2X;
using Sfs2X.Entities.Data;
using UnityEngine;

public class TAGetRAChapterActivityCount : TAExtensionRequest<int>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TAGetRAChapterActivityCount"/> class.
    /// </summary>
    /// <param name="sf">Smart Fox instance.</param>
    /// <param name="onResponse">On response.</param>
    public TAGetRAChapterActivityCount(SmartFox sf, System.Action<int> onResponse)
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
        // The academy requests use the lowercase key parameter, unlike the quest requests' KEY.
        Vars.PutUtfString("key", chapterKey);
    }

    /// <summary>
    /// Gets the unique ID to represent this request.
    /// </summary>
    protected override string Id
    {
        get { return "GET_RA_CHAPTER_ACTIVITY_COUNT"; }
    }

    /// <summary>
    /// Processes the response sent by the server initiated by this request.
    /// </summary>
    /// <param name="evtParams">Event parameters.</param>
    protected override int ProcessResponse(SFSObject evtParams)
    {
        if (!IsResponseOk(evtParams))
        {
            // Failure returns 0, which the callback cannot tell apart from a chapter with no
            // activities.
            return 0;
        }

        return evtParams.GetInt("data");
    }

    #endregion
}
