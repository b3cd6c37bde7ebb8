/*
 * Identifies a move by source combatant, target combatant and round, read from "src", "tar" and
 * "rnd". Equality compares all three fields. A null object gives -1 in every field; the
 * parameterless struct constructor gives 0.
 */
using System;
using Sfs2X.Entities.Data;

namespace Battle
{
    public struct MoveRecordId
    {
        public readonly int SourceCombatantId;
        public readonly int TargetCombatantId;
        public readonly int RoundId;

        private MoveRecordId(int sourceCombatantId, int targetCombatantId, int roundId)
        {
            SourceCombatantId = sourceCombatantId;
            TargetCombatantId = targetCombatantId;
            RoundId = roundId;
        }

        private static MoveRecordId Default()
        {
            return new MoveRecordId(-1, -1, -1);
        }

        public static MoveRecordId FromSFSObject(ISFSObject obj)
        {
            if (obj == null)
            {
                return Default();
            }

            return new MoveRecordId(
                obj.GetInt("src"),
                obj.GetInt("tar"),
                obj.GetInt("rnd")
                );
        }

        public override bool Equals(object obj)
        {
            if(obj == null)
            {
                return false;
            }
            if(!(obj is MoveRecordId))
            {
                return false;
            }

            MoveRecordId other = (MoveRecordId)obj;
            return 
                other.SourceCombatantId == SourceCombatantId &&
                other.TargetCombatantId == TargetCombatantId &&
                other.RoundId == RoundId;
        }

        public override int GetHashCode()
        {
            // XOR ignores field order, so (1,2,3) and (2,1,3) both hash to 1^2^3 = 0. Equals still
            // tells them apart, because it compares each field by name.
            return SourceCombatantId.GetHashCode() ^ TargetCombatantId.GetHashCode() ^ RoundId.GetHashCode();
        }

        /// <summary>
        /// The result is decided by Equals, which compares all three fields.
        /// </summary>
        public static bool operator==(MoveRecordId a, MoveRecordId b)
        {
            if(object.Equals(a, null) || object.Equals(b, null))
            {
                return false;
            }

            return a.Equals(b);
        }

        public static bool operator!=(MoveRecordId a, MoveRecordId b)
        {
            return !(a == b);
        }
    }
}
