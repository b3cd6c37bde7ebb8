/*
 * Groups the hit records that share one hit number, keyed by combatant id. FromSFSObject converts
 * each "recs" entry with HitRecord.FromSFSObject and drops records whose id is -1. A later record
 * with the same id replaces an earlier one. GetForCombatant returns null for an id it does not
 * hold.
 */
using System.Collections;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace Battle
{
    public class HitRecordCollection
    {
        public readonly int HitNum;
        private Dictionary<int, HitRecord> records;

        private HitRecordCollection(int hitNum, Dictionary<int, HitRecord> records)
        {
            HitNum = hitNum;
            this.records = records ?? new Dictionary<int, HitRecord>();
        }

        public IEnumerable<HitRecord> Records
        {
            get
            {
                return records.Values;
            }
        }

        public HitRecord GetForCombatant(int combatantId)
        {
            if (!records.ContainsKey(combatantId))
            {
                return null;
            }
            return records[combatantId];
        }

        public static HitRecordCollection FromSFSObject(ISFSObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            ISFSArray recs = obj.GetSFSArray("recs");
            var result = new Dictionary<int, HitRecord>();

            // When "recs" is null the collection is empty but still carries the "hit" number.
            if (recs != null)
            {
                for (int i = 0; i < recs.Count; i++)
                {

                    var rec = HitRecord.FromSFSObject(recs.GetSFSObject(i));
                    if (rec.CombatantId == -1)
                    {
                        continue;
                    }

                    // The indexer assigns rather than adds, so a duplicate combatant id overwrites
                    // the entry instead of throwing.
                    result[rec.CombatantId] = rec;
                }
            }

            return new HitRecordCollection(obj.GetInt("hit"), result);
        }
    }
}
