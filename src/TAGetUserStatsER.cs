using System.Collections.Generic;
using Sfs2X;
using Sfs2X.Entities.Data;
using UnityEngine;

public class TAGetUserStatsER : TAExtensionRequest<StatsData>
{

    /// <summary>
    /// Initializes a new instance of the <see cref="TAGetUserStatsER"/> class.
    /// </summary>
    /// <param name="sf">Smart Fox instance.</param>
    /// <param name="onResponse">On response.</param>
    public TAGetUserStatsER(SmartFox sf, System.Action<StatsData> onResponse)
        : base(sf, onResponse)
    {
    }

    public void InitializeData(string username)
    {
        Vars.PutUtfString("username", username);
    }

    #region Implementation overrides

    /// <summary>
    /// Gets the unique ID to represent this request.
    /// </summary>
    protected override string Id
    {
        get { return "GET_USER_STATS"; }
    }

    /// <summary>
    /// Processes the response sent by the server initiated by this request.
    /// </summary>
    /// <param name="evtParams">Evt parameters.</param>
    protected override StatsData ProcessResponse(SFSObject evtParams)
    {
        // This reply is read without an IsResponseOk check; curr_level and char_levels are read
        // directly.
        int curLevel = evtParams.GetInt("curr_level");

        // char level data
        ISFSArray charData = evtParams.GetSFSArray("char_levels");
        List<CharacterLevelData> charLevels = new List<CharacterLevelData>();
        // One CharacterLevelData per char_levels entry, kept in the server's order.
        if (charData != null)
        foreach (ISFSObject data in charData)
        {
            CharacterLevelData clData = new CharacterLevelData();
            clData.FromISFSObject(data);
            charLevels.Add(clData);
        }
        return new StatsData(curLevel, charLevels);
    }

    #endregion
}
