/*
 * Reads one combatant's status effect entry from an SFSObject: the combatant id, the effect
 * itself, and the sets of status effect types that were activated and removed. FromSFSObject
 * parses the "actsefs" and "remsefs" string arrays into hash sets, so a repeated type name becomes
 * one entry. IsMarkedAsUsed starts false and can be set to flag a record as used.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;

#region ReSharper settings
// ReSharper disable InconsistentNaming
#endregion

namespace Battle
{
    // Container for individual StatusEffectRecords, which apply to single combatants.
    public class StatusEffectRecord
    {
        public readonly int CombatantId;
        public readonly BaseStatusEffect StatusEffect;
        public readonly IEnumerable<StatusEffectType> ActivatedStatusEffects;
        public readonly IEnumerable<StatusEffectType> RemovedStatusEffects;

        // Marks whether this record has already been used.
        public bool IsMarkedAsUsed { get; set; }

        /// <summary>
        /// Private, so records are built through FromSFSObject. Null type lists are replaced by
        /// empty lists, so both properties are never null.
        /// </summary>
        private StatusEffectRecord(int combatantId,
                                   BaseStatusEffect statusEffect,
                                   IEnumerable<StatusEffectType> activatedStatusEffects,
                                   IEnumerable<StatusEffectType> removedStatusEffects)
        {
            this.IsMarkedAsUsed = false;
            this.CombatantId = combatantId;
            this.StatusEffect = statusEffect;
            this.ActivatedStatusEffects = activatedStatusEffects ?? new List<StatusEffectType>();
            this.RemovedStatusEffects = removedStatusEffects ?? new List<StatusEffectType>();
        }

        public static StatusEffectRecord FromSFSObject(ISFSObject obj)
        {
            if (obj == null) return null;

            var activatedStatusEffects = new HashSet<StatusEffectType>();
            var removedStatusEffects = new HashSet<StatusEffectType>();

            // A missing key leaves the matching set empty.
            if (obj.ContainsKey("actsefs"))
            {
                ISFSArray arr = obj.GetSFSArray("actsefs");
                for (int i = 0; i < arr.Count; i++)
                {
                    StatusEffectType sefs = arr.GetUtfString(i).ParseEnum<StatusEffectType>();
                    activatedStatusEffects.Add(sefs);
                }
            }

            if (obj.ContainsKey("remsefs"))
            {
                ISFSArray arr = obj.GetSFSArray("remsefs");
                for (int i = 0; i < arr.Count; i++)
                {
                    StatusEffectType sefs = arr.GetUtfString(i).ParseEnum<StatusEffectType>();
                    removedStatusEffects.Add(sefs);
                }
            }

            // The id and sef keys are read without the ContainsKey checks used for the two lists.
            return new StatusEffectRecord(obj.GetInt("id"),
                                          BaseStatusEffect.FromSFSObject(obj.GetSFSObject("sef")),
                                          activatedStatusEffects,
                                          removedStatusEffects);
        }
    }
}
