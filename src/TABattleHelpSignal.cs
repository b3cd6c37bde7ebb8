/*
 * Sends the request BATTLE_HELP_SIGNAL for a battle room, identified by its name. The reply is
 * reduced to a bool by IsResponseOk.
 */
using Sfs2X;
using Sfs2X.Entities;
using Sfs2X.Entities.Data;
using System;

public class TABattleHelpSignal : TAExtensionRequest<bool>
{
	public TABattleHelpSignal(SmartFox sf, Action<bool> onResponse) : base(sf, onResponse)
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
		get { return "BATTLE_HELP_SIGNAL";  }
	}

	protected override bool ProcessResponse(SFSObject evtParams)
	{
		return IsResponseOk(evtParams);
	}
}
