/*
 * Builds an Episode value from a SmartFox ISFSObject. If any read or the enum parse throws, the
 * exception is logged and all four fields are overwritten with a fixed active EP00 prologue at
 * level id 5.
 */
using Sfs2X.Entities.Data;

using System;

public struct Episode
{
    public string Name;
    public EpisodeCode Code;
    public int MaxCharLevelId;
    public bool IsActive;

    public static Episode FromSFSObject(ISFSObject obj)
    {
        var episode = new Episode();

        try
        {
            episode.Name = obj.GetUtfString("name");
            episode.Code = StringUtil.ParseEnum<EpisodeCode>(obj.GetUtfString("episode_code"));
            episode.MaxCharLevelId = obj.GetInt("char_level_id");
            // A missing is_active key yields false instead of throwing.
            episode.IsActive = obj.ContainsKey("is_active") ? obj.GetBool("is_active") : false;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogException(e);
            episode.Name = "Prologue";
            episode.Code = EpisodeCode.EP00;
            episode.MaxCharLevelId = 5;
            episode.IsActive = true;
        }
            return episode;
    }
}
