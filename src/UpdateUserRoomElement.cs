using System;

using Sfs2X.Entities.Data;

/// <summary>
/// A struct containing all the information required to update a Room on the server 
/// </summary>
public struct RoomUpdate
{
    public string RoomKey;
    public string UserDetailsXml;

    public override string ToString()
    {
        return string.Format("Key={0}, Details={1}", this.RoomKey, this.UserDetailsXml);
    }
}

/// <summary>
/// A transaction element that updates room state
/// </summary>
public partial class UpdateUserRoomElement : GenericTransactionElement<RoomUpdate>
{
    public const string Type = "UPDATE_USER_ROOM";

    public UpdateUserRoomElement(OnApplyHandler<RoomUpdate> onApplyHandler)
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

    /// <summary>
    /// RoomUpdate is a struct, so Obj is never null. A default RoomUpdate has null fields and is
    /// rejected below.
    /// </summary>
    public override ISFSObject ToSFSObject()
    {
        ISFSObject data = base.ToSFSObject();

        // Both the key and the details are required. If either is empty, the element is dropped
        // from the transaction.
        if (string.IsNullOrEmpty(this.Obj.RoomKey) || string.IsNullOrEmpty(this.Obj.UserDetailsXml))
        {
            return null;
        }

        SFSObject room = new SFSObject();

        room.PutUtfString("ROOM_KEY", this.Obj.RoomKey);
        SFSObjectExtensions.PutUtfStringOrArray(room, "DETAILS", this.Obj.UserDetailsXml);

        data.PutSFSObject("ROOM_CHANGE", room);

        return data;
    }
    #endregion

    /// <summary>
    /// Specifies if this transaction element is superseded by another
    /// </summary>
    public override bool IsSupersededBy(TransactionElement e)
    {
        // Class or base not compatible
        bool baseResult = base.IsSupersededBy(e);
        // Any UpdateUserRoomElement with an equal RoomKey supersedes this one, and two null keys
        // count as equal. Other element types fall back to the base result.
        UpdateUserRoomElement other = e as UpdateUserRoomElement;
        if (other == null)
        {
            return baseResult;
        }

        // Keys must match
        return other.Obj.RoomKey == this.Obj.RoomKey;
    }
}
