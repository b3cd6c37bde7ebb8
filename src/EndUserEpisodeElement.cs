/*
 * Transaction element of type END_USER_EPISODE that sends the stored episode's code, as a string,
 * under episodeCode.
 */
using System;

using Sfs2X.Entities.Data;

/// <summary>
/// A transaction element that terminates the user's episode progress tracking
/// </summary>
public partial class EndUserEpisodeElement : GenericTransactionElement<Episode>
{
	public const string Type = "END_USER_EPISODE";

	public EndUserEpisodeElement(OnApplyHandler<Episode> onApplyHandler)
		: base(onApplyHandler)
	{
	}

	#region implemented abstract members of TransactionElement
	public override string ElementType
	{
		get
		{
			return Type;
		}
	}

	public override ISFSObject ToSFSObject()
	{
		ISFSObject data = base.ToSFSObject();
		// Obj is read without a null check, so Apply must have stored an episode before this is
		// called.
		data.PutUtfString("episodeCode", this.Obj.Code.ToString());

		return data;
	}
	#endregion

	public override string ToString()
	{
		return string.Format("[{0}: EpisodeCode={1}]", ElementType, this.Obj.Code);
	}
}
