using Sfs2X.Entities.Data;

public partial class EndUserEpisodeElement
{
	/// <summary>
	/// The server answer carries either the full episode (episode_code, name, ...) or only the
	/// episodeCode that ToSFSObject sends.
	/// </summary>
	public override bool Apply(ISFSObject obj)
	{
		Episode episode;
		if (obj.ContainsKey("episode_code"))
		{
			episode = Episode.FromSFSObject(obj);
		}
		else
		{
			episode = new Episode();
			episode.Code = StringUtil.ParseEnum<EpisodeCode>(obj.GetUtfString("episodeCode"));
		}

		return Apply(episode);
	}
}
