/*
 * Sends the request GET_GAME_VERSION and builds a new GameVersion from the reply's VERSION and
 * API_URL values.
 */
using Sfs2X;
using Sfs2X.Entities.Data;
using System;

public class TAGetGameVersionER : TAExtensionRequest<GameVersion>
{
	public TAGetGameVersionER(SmartFox sf, Action<GameVersion> onResponse) : base(sf, onResponse)
  {

  }

	protected override string Id
  {
		get { return "GET_GAME_VERSION"; }
	}

	protected override GameVersion ProcessResponse(SFSObject evtParams)
	{
		var newVersion = GameVersion.CreateNew();
		newVersion.ServerVersion = evtParams.GetUtfString("VERSION");
		// The API address is stored with the HTTPS scheme prefixed. A missing API_URL leaves only
		// the scheme.
		newVersion.aetherlightApiUrl = "https://" + evtParams.GetUtfString("API_URL");

		return newVersion;
	}
}
