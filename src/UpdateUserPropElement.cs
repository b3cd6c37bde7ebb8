using System;

using Sfs2X.Entities.Data;

/// <summary>
/// A struct containing all the information required to update a Prop on the server 
/// </summary>
public struct PropUpdate
{
	public string PropPath; // Formatted as RoomKey.PropKey. 
	public string NewState;
	/// <summary>
	/// When null, ACTIVE is left out of the payload.
	/// </summary>
	public bool? NewIsActive;

	public override string ToString()
	{
		return string.Format("Path={0}, State={1}, IsActive={2}", PropPath, NewState, NewIsActive);
	}
}

/// <summary>
/// A transaction element that updates a stateful prop
/// </summary>
public partial class UpdateUserPropElement : GenericTransactionElement<PropUpdate>
{
	public const string Type = "UPDATE_USER_PROP";

	public UpdateUserPropElement(OnApplyHandler<PropUpdate> onApplyHandler)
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

		SFSObject prop = new SFSObject();
		// PropPath needs at least one dot, or keys[1] throws. Anything after a second dot is
		// ignored: "A.B.C" sends ROOM_KEY A and PROP_KEY B.
		string[] keys = this.Obj.PropPath.Split('.');

		prop.PutUtfString("ROOM_KEY", keys[0]);
		prop.PutUtfString("PROP_KEY", keys[1]);

		// Null fields are left out, so only the values that are set reach the server.
		if (this.Obj.NewState != null)
		{
			prop.PutUtfString("STATE", this.Obj.NewState);
		}

		if (this.Obj.NewIsActive != null)
		{
			// A nullable bool formats as "True" or "False".
			prop.PutUtfString("ACTIVE", this.Obj.NewIsActive.ToString());
		}

		data.PutSFSObject("PROP_CHANGE", prop);
		return data;
	}
	#endregion
}
