/*
 * Turns one server-sent hit object into a record of what a hit did to one combatant. It holds the
 * damage, the damage type, the status effect types activated on the hitter and on the hit
 * combatant, the types removed, and the status effects added. FromSFSObject reads four optional
 * arrays into sets and passes them to the private constructor, which swaps any null collection for
 * an empty list. IsMarkedAsUsed is the only member that can change after construction; MoveRecord
 * sets it once the hit has been handed to its handler.
 */
using Sfs2X.Entities.Data;

namespace Battle
{
    using System.Collections.Generic;

    public class HitRecord
    {
        /// <summary>
        /// Starts false. MoveRecord.TriggerHitEvent sets it after calling its handler and refuses
        /// to deliver a record that has it set; TriggerRemainingEvents skips records that have it
        /// set.
        /// </summary>
        public bool IsMarkedAsUsed { get; set; }

        public readonly int CombatantId;
        public readonly Damage Damage;
        public readonly string DamageType;
        public readonly IEnumerable<StatusEffectType> ActivatedStatusEffectsOnHitterCombatant;
        public readonly IEnumerable<StatusEffectType> ActivatedStatusEffectsOnHitCombatant;
        public readonly IEnumerable<StatusEffectType> RemovedStatusEffects;
        public readonly IEnumerable<BaseStatusEffect> AddedStatusEffects;

        /// <summary>
        /// Private, so records are built only through FromSFSObject. Any null collection becomes an
        /// empty list, so callers can enumerate every collection without a null check.
        /// </summary>
        private HitRecord(int combatantId, Damage damage, string damageType,
            IEnumerable<StatusEffectType> activatedStatusEffectsOnHitterCombatant, IEnumerable<StatusEffectType> activatedStatusEffectsOnHitCombatant,
            IEnumerable<StatusEffectType> removedStatusEffects, IEnumerable<BaseStatusEffect> addedStatusEffects)
        {
            IsMarkedAsUsed = false;
            CombatantId = combatantId;
            Damage = damage;
            DamageType = damageType;
            ActivatedStatusEffectsOnHitterCombatant = activatedStatusEffectsOnHitterCombatant ?? new List<StatusEffectType>();
            ActivatedStatusEffectsOnHitCombatant = activatedStatusEffectsOnHitCombatant ?? new List<StatusEffectType>();
            RemovedStatusEffects = removedStatusEffects ?? new List<StatusEffectType>();
            AddedStatusEffects = addedStatusEffects ?? new List<BaseStatusEffect>();
        }

        /// <summary>
        /// Returns null for a null object. "id", "dam" and "type" are read without a ContainsKey
        /// check. The four effect arrays are optional; a missing one leaves its set empty.
        /// </summary>
        public static HitRecord FromSFSObject(ISFSObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            // HashSets collapse duplicates: an array that lists the same effect type twice yields
            // one entry.
            var activatesEffectOnAttacker = new HashSet<StatusEffectType>();
            var activatesEffectOnVictim = new HashSet<StatusEffectType>();
            var removesEffectOnVictim = new HashSet<StatusEffectType>();
            var addsEffectToHitCombatant = new HashSet<BaseStatusEffect>();

            if (obj.ContainsKey("hitteractsefs"))
            {
                ISFSArray sefs = obj.GetSFSArray("hitteractsefs");
                for (int i = 0; i < sefs.Count; i++)
                {
                    var activatesEffectType = StringUtil.ParseEnum<StatusEffectType>(sefs.GetUtfString(i));
                    activatesEffectOnAttacker.Add(activatesEffectType);
                }
            }
            if (obj.ContainsKey("hitactsefs"))
            {
                ISFSArray sefs = obj.GetSFSArray("hitactsefs");
                for (int i = 0; i < sefs.Count; i++)
                {
                    var activatesEffectType = StringUtil.ParseEnum<StatusEffectType>(sefs.GetUtfString(i));
                    activatesEffectOnVictim.Add(activatesEffectType);
                }
            }
            if (obj.ContainsKey("remsefs"))
            {
                ISFSArray sefs = obj.GetSFSArray("remsefs");
                for (int i = 0; i < sefs.Count; i++)
                {
                    var removesEffecType = StringUtil.ParseEnum<StatusEffectType>(sefs.GetUtfString(i));
                    removesEffectOnVictim.Add(removesEffecType);
                }
            }
            // Unlike the three arrays above, which hold type names as strings, "sefs" holds whole
            // objects; BaseStatusEffect.FromSFSObject converts each one.
            if (obj.ContainsKey("sefs"))
            {
                var sefs = obj.GetSFSArray("sefs");
                for (int i = 0; i < sefs.Count; i++)
                {
                    var addedEffect = BaseStatusEffect.FromSFSObject(sefs.GetSFSObject(i));
                    addsEffectToHitCombatant.Add(addedEffect);
                }
            }

            return new HitRecord(
                obj.GetInt("id"), Damage.FromString(obj.GetUtfString("dam")), obj.GetUtfString("type"),
                activatesEffectOnAttacker, activatesEffectOnVictim, removesEffectOnVictim, addsEffectToHitCombatant);
        }

    }
}
