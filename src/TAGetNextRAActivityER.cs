using System.Collections.Generic;
using EvleNex;
using Sfs2X;
using Sfs2X.Entities.Data;
using UnityEngine;

public class TAGetNextRAActivityER : TAExtensionRequest<List<ActivityData>>
{

    /// <summary>
    /// Initializes a new instance of the <see cref="TAGetNextRAActivityER"/> class.
    /// </summary>
    /// <param name="sf">Smart Fox instance.</param>
    /// <param name="onResponse">On response.</param>
    public TAGetNextRAActivityER(SmartFox sf, System.Action<List<ActivityData>> onResponse)
        : base(sf, onResponse)
    {
    }

    public void InitializeData(ChapterDefinition chapter, string completedActivityKey)
    {
        // With no chapter nothing is put into Vars, so neither key nor completed is sent.
        if (chapter == null)
        {
            return;
        }

        Vars.PutUtfString("key", chapter.Key);
        Vars.PutUtfString("completed", completedActivityKey);
    }

    #region Implementation overrides

    /// <summary>
    /// Gets the unique ID to represent this request.
    /// </summary>
    protected override string Id
    {
        get { return "GET_NEXT_RA_ACTIVITY"; }
    }

    /// <summary>
    /// Processes the response sent by the server initiated by this request.
    /// </summary>
    /// <param name="evtParams">Event parameters.</param>
    protected override List<ActivityData> ProcessResponse(SFSObject evtParams)
    {
        // A failed response and a missing data array both give null; a present array gives a list,
        // possibly empty, in server order.
        if (!IsResponseOk(evtParams))
        {
            return null;
        }

        List<ActivityData> response = new List<ActivityData>();
        ISFSArray allActivities = evtParams.GetSFSArray("data");
        if (allActivities != null)
        {
            foreach (ISFSObject activityData in allActivities)
            {
                // Each entry is passed straight to ActivityData.FromSFSObject and its result is
                // added as is.
                response.Add(ActivityData.FromSFSObject(activityData));
            }

            return response;
        }

        return null;
    }

    #endregion
}
