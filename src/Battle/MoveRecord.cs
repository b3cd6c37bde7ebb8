/*
 * Holds the server's resolution of one move: hit collections keyed by hit number, status effect
 * collections keyed by effect type, and the visual description. It passes single records to
 * handlers as the presentation reaches them. SetEventHandlers must be called first, because each
 * trigger does nothing while its handler is null. TriggerHitEvent, TriggerApplyStatusEffectEvent
 * and TriggerAllApplyStatusEffectEvents mark each record they deliver as used, so those paths
 * never deliver a record twice. TriggerRemainingEvents then delivers whatever is still unmarked
 * and leaves the flags as they are.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Entities.Data;
using Xml;
using UnityEngine;

namespace Battle
{
    public class MoveRecord
    {
        public delegate void OnHitEvent(HitRecord hit);
        public delegate void OnApplyStatusEffectEvent(StatusEffectRecord sef);

        /// <summary>
        /// Null until SetEventHandlers runs. The two handlers are replaced together on each call.
        /// </summary>
        private OnHitEvent onHit;
        private OnApplyStatusEffectEvent onApplyStatusEffect;

        /// <summary>
        /// Keyed by HitRecordCollection.HitNum. When two collections share a number, the later one
        /// parsed wins.
        /// </summary>
        private readonly Dictionary<int, HitRecordCollection> hits;
        /// <summary>
        /// One collection per effect type. As with hits, a later collection of the same type
        /// replaces an earlier one.
        /// </summary>
        private readonly Dictionary<StatusEffectType, StatusEffectRecordCollection> sefs;

        public readonly MoveRecordId Id;
        public readonly VisualResolution Visuals;

        private MoveRecord(MoveRecordId id, Dictionary<int, HitRecordCollection> hits, Dictionary<StatusEffectType, StatusEffectRecordCollection> statusEffects, VisualResolution visuals)
        {
            Id = id;
            this.hits = hits ?? new Dictionary<int, HitRecordCollection>();
            sefs = statusEffects ?? new Dictionary<StatusEffectType, StatusEffectRecordCollection>();
            Visuals = visuals;
        }

        /// <summary>
        /// Passing null for either handler turns that kind of event off.
        /// </summary>
        public void SetEventHandlers(OnHitEvent onHit, OnApplyStatusEffectEvent onApplyStatusEffect)
        {
            this.onHit = onHit;
            this.onApplyStatusEffect = onApplyStatusEffect;
        }

        /// <summary>
        /// For example, TriggerHitEvent(5, 2) finds the collection for hit 2, then the record for
        /// combatant 5, calls onHit once and marks the record used. A second identical call returns
        /// without firing. If onHit is null, the record stays unmarked.
        /// </summary>
        public void TriggerHitEvent(int combatantId, int hitNum)
        {
            if (onHit == null)
            {
                return;
            }

            // Looks hit numbers up as keys, so they need not run from 0 to Count-1; a number
            // with no collection returns here.
            HitRecordCollection collection;
            if (!hits.TryGetValue(hitNum, out collection) || collection == null)
            {
                return;
            }

            HitRecord hit = collection.GetForCombatant(combatantId);
            if (hit == null || hit.IsMarkedAsUsed)
            {
                return;
            }

            if(onHit != null)
            {
                onHit.Invoke(hit);
            }

            hit.IsMarkedAsUsed = true;
        }

        /// <summary>
        /// Uses the same lookup as TriggerHitEvent, but keyed by effect type rather than hit
        /// number.
        /// </summary>
        public void TriggerApplyStatusEffectEvent(int combatantId, StatusEffectType type)
        {
            if(onApplyStatusEffect == null)
            {
                return;
            }

            StatusEffectRecordCollection collection;
            if(!sefs.TryGetValue(type, out collection) || collection == null)
            {
                return;
            }

            StatusEffectRecord effect = collection.GetForCombatant(combatantId);
            if(effect == null || effect.IsMarkedAsUsed)
            {
                return;
            }

            if(onApplyStatusEffect != null)
            {
                onApplyStatusEffect.Invoke(effect);
            }

            effect.IsMarkedAsUsed = true;
        }

        /// <summary>
        /// Walks every effect type for the combatant. It does not return early when
        /// onApplyStatusEffect is null: found records are still marked used even though no handler
        /// ran.
        /// </summary>
        public void TriggerAllApplyStatusEffectEvents(int combatantId)
        {
            foreach(StatusEffectRecordCollection collection in sefs.Values)
            {
                if(collection == null)
                {
                    continue;
                }

                StatusEffectRecord effect = collection.GetForCombatant(combatantId);
                if(effect == null || effect.IsMarkedAsUsed)
                {
                    continue;
                }

                if(onApplyStatusEffect != null)
                {
                    onApplyStatusEffect.Invoke(effect);
                }

                effect.IsMarkedAsUsed = true;
            }
        }

        /// <summary>
        /// Triggers the events of all hit and status effect records that have not been used yet.
        /// </summary>
        public void TriggerRemainingEvents()
        {
            // Every hit record is delivered before any status effect record. Within each group,
            // order follows dictionary enumeration.
            foreach(var hitCollection in hits)
            {
                foreach(HitRecord hit in hitCollection.Value.Records)
                {
                    if(hit.IsMarkedAsUsed)
                    {
                        continue;
                    }
                    if(onHit != null)
                    {
                        onHit.Invoke(hit);
                    }
                }
            }

            foreach(var sefCollection in sefs)
            {
                foreach(StatusEffectRecord sef in sefCollection.Value.Records)
                {
                    if(sef.IsMarkedAsUsed)
                    {
                        continue;
                    }
                    if(onApplyStatusEffect != null)
                    {
                        onApplyStatusEffect.Invoke(sef);
                    }
                }
            }
        }


        #region Deserialization from server
        /// <summary>
        /// Returns null when obj is null or has no "id". "hits" and "sefs" are optional, and
        /// collections that convert to null are skipped.
        /// </summary>
        public static MoveRecord FromSFSObject(ISFSObject obj)
        {
            if (obj == null)
            {
                return null;
            }

            MoveRecordId id;
            if (!TryGetId(obj, out id))
            {
                return null;
            }

            var hits = new Dictionary<int, HitRecordCollection>();
            if (obj.ContainsKey("hits"))
            {
                ISFSArray hitsArray = obj.GetSFSArray("hits");
                for (int i = 0; i < hitsArray.Count; i++)
                {
                    HitRecordCollection collection = HitRecordCollection.FromSFSObject(hitsArray.GetSFSObject(i));
                    if (collection == null)
                    {
                        continue;
                    }
                    hits[collection.HitNum] = collection;
                }
            }

            var sefs = new Dictionary<StatusEffectType, StatusEffectRecordCollection>();
            if (obj.ContainsKey("sefs"))
            {
                ISFSArray sefArray = obj.GetSFSArray("sefs");
                for (int i = 0; i < sefArray.Count; i++)
                {
                    StatusEffectRecordCollection collection = StatusEffectRecordCollection.FromSFSObject(sefArray.GetSFSObject(i));
                    if (collection == null)
                    {
                        continue;
                    }
                    sefs[collection.Type] = collection;
                }
            }

            // Stays null when "vis" is absent, so Visuals can be null on a parsed record.
            VisualResolution visuals = null;
            if (obj.ContainsKey("vis"))
            {
                // "vis" carries XML as a string, which is parsed into a node before
                // VisualResolution reads it.
                XMLNode visualsNode = XMLNodeHandler.convert(obj.GetUtfString("vis"));
                visuals = VisualResolution.FromXml(visualsNode);

                UnityEngine.Debug.Log("[BATTLE.FIX] " + visuals.ToXml().ToString());
            }
            else
            {
                UnityEngine.Debug.Log("[BATTLE.FIX] Vis key missing");
            }

            return new MoveRecord(id, hits, sefs, visuals);
        }

        /// <summary>
        /// On failure, id is new MoveRecordId(), whose fields are all 0. This differs from the -1
        /// values that MoveRecordId.FromSFSObject returns for a null object.
        /// </summary>
        public static bool TryGetId(ISFSObject obj, out MoveRecordId id)
        {
            id = new MoveRecordId();
            if (obj == null)
            {
                return false;
            }

            if (!obj.ContainsKey("id"))
            {
                return false;
            }

            id = MoveRecordId.FromSFSObject(obj.GetSFSObject("id"));
            return true;
        }

        /// <summary>
        /// The id is zero-valued and there are no hits or effects, so every trigger finds nothing
        /// and only Visuals is useful.
        /// </summary>
        public static MoveRecord DEBUG_CreateWithVisuals(VisualResolution visuals)
        {
            return new MoveRecord( 
                new MoveRecordId(), 
                new Dictionary<int, HitRecordCollection>(),
                new Dictionary<StatusEffectType, StatusEffectRecordCollection>(),
                visuals );
        }

        #endregion
    }
}
