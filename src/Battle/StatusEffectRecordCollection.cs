/*
 * Groups the status effect records of one status effect type by combatant id. It is built from an
 * SFSObject whose "key" names the type and whose "recs" array holds one record object per entry.
 * GetForCombatant returns null when a combatant has no record.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;

#region ReSharper settings
// ReSharper disable InconsistentNaming
#endregion

namespace Battle
{
    // Container for collections of StatusEffectRecords.
    public class StatusEffectRecordCollection
    {
        public readonly StatusEffectType Type;

        private Dictionary<int, StatusEffectRecord> records;
        public IEnumerable<StatusEffectRecord> Records
        {
            get { return this.records.Values; }
        }

        private StatusEffectRecordCollection(StatusEffectType type, Dictionary<int, StatusEffectRecord> records)
        {
            this.Type = type;
            // A null dictionary becomes an empty one, so Records and GetForCombatant never see
            // null.
            this.records = records ?? new Dictionary<int, StatusEffectRecord>();
        }

        public StatusEffectRecord GetForCombatant(int combatantId)
        {
            if (!records.ContainsKey(combatantId)) return null;

            return this.records[combatantId];
        }

        public static StatusEffectRecordCollection FromSFSObject(ISFSObject obj)
        {
            if (obj == null) return null;

            ISFSArray recordCollection = obj.GetSFSArray("recs");

            var records = new Dictionary<int, StatusEffectRecord>();
            // A null recs array gives an empty collection that still carries its type.
            if (recordCollection != null)
            {
                for (int i = 0; i < recordCollection.Count; i++)
                {
                    StatusEffectRecord record = StatusEffectRecord.FromSFSObject(recordCollection.GetSFSObject(i));
                    // Records with combatant id -1 are skipped. When two records share an id, the
                    // later one replaces the earlier.
                    if (record.CombatantId == -1) continue;
                    records[record.CombatantId] = record;
                }
            }

            return new StatusEffectRecordCollection(obj.GetUtfString("key").ParseEnum<StatusEffectType>(), records);
        }
    }
}
