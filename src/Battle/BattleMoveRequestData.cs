/*
 * Carries one move choice for a round: the round id, the target, the move's key, an optional
 * action type and a weapon key. ToSFSObject flattens them into an SFSObject in which any null
 * string becomes empty.
 */
using Sfs2X.Entities.Data;
using UnityEngine;

namespace Battle
{
	/// <summary>
	/// Packaging all necessary info for a move request so it's easier to handle in code
	/// and to send to the server.
	/// </summary>
	public class BattleMoveRequestData
	{
		private readonly int roundId;
		private readonly int targetCombatantId;
		private readonly string moveKey;
		private string actionType;
		private string weaponKey;

		public BattleMoveRequestData(
			int roundId,
			int targetCombatantId,
			BaseMoveDefn move,
			string weaponKey)
		{
			this.roundId = roundId;
			this.targetCombatantId = targetCombatantId;
			// Only the move's key is kept; a null move leaves it null until serialisation turns it
			// into an empty string.
			this.moveKey = move == null ? null : move.Key;
			this.weaponKey = weaponKey;
		}

		public int TargetCombatantId
		{
			get { return targetCombatantId; }
		}

		public string MoveKey
		{
			get { return moveKey; }
		}

		public string ActionType
		{
			get { return actionType; }
		}

		public string WeaponKey
		{
			get { return weaponKey; }
		}

		public void SetActionType(string actionType)
		{
			// The action type is the only field set after construction; null is stored as empty.
			this.actionType = actionType ?? string.Empty;
		}

		public ISFSObject ToSFSObject()
		{
			var obj = new SFSObject();
			obj.PutInt("roundId", roundId);
			obj.PutInt("tarId", targetCombatantId);
			obj.PutUtfString("moveKey", moveKey ?? string.Empty);
			obj.PutUtfString("actionType", actionType ?? string.Empty);
			obj.PutUtfString("weaponKey", weaponKey ?? string.Empty);
			return obj;
		}

		public override string ToString()
		{
			return string.Format("{0}-{1}:{2}-{3}:{4}",
				roundId,
				targetCombatantId,
				moveKey,
				actionType,
				weaponKey);
		}
	}
}
