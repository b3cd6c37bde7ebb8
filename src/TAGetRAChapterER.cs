using EvleNex;
using Sfs2X;
using Sfs2X.Entities.Data;
using UnityEngine;

public class TAGetRAChapterER : TAExtensionRequest<ChapterData>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TAGetRAChapterER"/> class.
    /// </summary>
    /// <param name="sf">Smart Fox instance.</param>
    /// <param name="onResponse">On response.</param>
    public TAGetRAChapterER(SmartFox sf, System.Action<ChapterData> onResponse)
        : base(sf, onResponse)
    {
    }

    /// <summary>
    /// Initializes the data.
    /// </summary>
    /// <param name="chapterKey">Chapter key.</param>
    public void InitializeData(string chapterKey)
    {
        // The chapter is identified by the lowercase key parameter.
        Vars.PutUtfString("key", chapterKey);
    }

    #region Implementation overrides

    /// <summary>
    /// Gets the unique ID to represent this request.
    /// </summary>
    protected override string Id
    {
        get { return "GET_RA_CHAPTER_DATA"; }
    }

    /// <summary>
    /// Processes the response sent by the server initiated by this request.
    /// </summary>
    /// <param name="evtParams">Event parameters.</param>
    protected override ChapterData ProcessResponse(SFSObject evtParams)
    {
        if (!IsResponseOk(evtParams))
        {
            // Null means the server reported failure; on success the result is whatever
            // ChapterData.FromSFSObject returns for the data object.
            return null;
        }

        return ChapterData.FromSFSObject(evtParams.GetSFSObject("data"));
    }

    #endregion
}
