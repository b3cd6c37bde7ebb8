using System.Collections.Generic;
using EvleNex;
using Sfs2X;
using Sfs2X.Entities.Data;
using UnityEngine;

public class TAGetUnlockedRAChaptersER : TAExtensionRequest<List<ChapterDefinition>>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="TAGetUnlockedRAChaptersER"/> class.
    /// </summary>
    /// <param name="sf">Smart Fox instance.</param>
    /// <param name="onResponse">On response.</param>
    public TAGetUnlockedRAChaptersER(SmartFox sf, System.Action<List<ChapterDefinition>> onResponse)
        : base(sf, onResponse)
    {
    }

    #region Implementation overrides

    /// <summary>
    /// Gets the unique ID to represent this request.
    /// </summary>
    protected override string Id
    {
        get { return "GET_UNLOCKED_RA_CHAPTERS"; }
    }

    /// <summary>
    /// Processes the response sent by the server initiated by this request.
    /// </summary>
    /// <param name="evtParams">Event parameters.</param>
    protected override List<ChapterDefinition> ProcessResponse(SFSObject evtParams)
    {
        if (!IsResponseOk(evtParams))
        {
            return null;
        }

        ISFSArray chapterData = evtParams.GetSFSArray("chapters");
        // A missing or empty chapters array gives null, not an empty list, so null covers both
        // failure and having no chapters.
        if (chapterData == null || chapterData.Count <= 0)
        {
            return null;
        }

        List<ChapterDefinition> chapters = new List<ChapterDefinition>();
        for (int i = 0; i < chapterData.Count; i++)
        {
            ISFSObject map = chapterData.GetSFSObject(i);
            // Null entries and maps that ChapterDefinition.FromSFSObject turns into null are
            // dropped, so the list can still end up empty.
            if (map == null)
            {
                continue;
            }

            ChapterDefinition chapter = ChapterDefinition.FromSFSObject(map);
            if (chapter == null)
            {
                continue;
            }

            chapters.Add(chapter);
        }

        return chapters;
    }

    #endregion
}
