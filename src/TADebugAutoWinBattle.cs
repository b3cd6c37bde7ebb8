/*
 * Sends the debug request DEBUG_AUTO_WIN_BATTLE for a battle room named in Vars. The reply becomes
 * a bool via IsResponseOk.
 */
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using System;

public class TADebugAutoWinBattle : TAExtensionRequest<bool>
{
	public TADebugAutoWinBattle(SmartFox sf, Action<bool> onResponse) : base(sf, onResponse)
	{
		
	}
	
	public void InitializeData(SFSRoom room)
	{
		// A null room leaves Vars without a room entry.
		if (room == null)
			return;

		Vars.PutUtfString("room", room.Name);
	}

	protected override string Id
	{
		get { return "DEBUG_AUTO_WIN_BATTLE";  }
	}

	protected override bool ProcessResponse(SFSObject evtParams)
	{
		return IsResponseOk(evtParams);
	}
}
