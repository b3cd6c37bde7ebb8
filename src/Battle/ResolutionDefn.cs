/*
 * Models one step of a resolution chain: the conditions under which it applies, the hits and
 * status effects it causes, and optional visuals. It packs all of these into an SFSObject.
 * ToSFSObject stores the chain index and chain id as plain fields and each other part as an XML
 * string: conditions under "conditions", hits and status effects together under "details", and
 * visuals under "visuals". Each condition writes itself as an "rcd" node with target and status
 * effect attributes.
 */
using System.Collections.Generic;
using Sfs2X.Entities.Data;

namespace Battle
{
    public struct ResolutionConditionDefn
    {
        public readonly Target.PartyType Target;
        public readonly StatusEffectType StatusEffect;

        public ResolutionConditionDefn(Target.PartyType target, StatusEffectType statusEffect)
        {
            Target = target;
            StatusEffect = statusEffect;
        }

        public XMLNode ToXml()
        {
            XMLNode rcd = new XMLNode("rcd");
            rcd.SetAttribute("tar", Target.ToString());
            rcd.SetAttribute("sef", StatusEffect.ToString());

            return rcd;
        }
    }

    public class ResolutionDefn
    {
        /// <summary>
        /// Builds an empty definition with empty lists and no hits or visuals. ChainIndex and
        /// ChainId keep their defaults of 0 and null.
        /// </summary>
        private ResolutionDefn()
        {
            this.Hits = null;
            this.conditions = new List<ResolutionConditionDefn>();
            this.statusEffects = new List<TargetedStatusEffectDefn>();
            this.Visuals = null;
        }
        /// <summary>
        /// Keeps the caller's lists by reference, so later changes to them show through Conditions
        /// and StatusEffects.
        /// </summary>
        public ResolutionDefn(int chainIndex,
                              string chainId,
                              List<ResolutionConditionDefn> conditions,
                              TargetedHitsDefn hits,
                              List<TargetedStatusEffectDefn> effects)
        {
            this.ChainIndex = chainIndex;
            this.ChainId = chainId;
            this.conditions = conditions;
            this.Hits = hits;
            this.statusEffects = effects;
        }


        public int ChainIndex { get; private set; }
        public string ChainId { get; private set; }

        private List<ResolutionConditionDefn> conditions;
        public IEnumerable<ResolutionConditionDefn> Conditions
        {
            get { return this.conditions; }
        }

        public TargetedHitsDefn Hits { get; private set; }

        private List<TargetedStatusEffectDefn> statusEffects;
        public IEnumerable<TargetedStatusEffectDefn> StatusEffects
        {
            get { return this.statusEffects; }
        }

        /// <summary>
        /// Visuals are set after construction through SetVisuals.
        /// </summary>
        public VisualResolution Visuals { get; private set; }
        public void SetVisuals(VisualResolution visuals)
        {
            Visuals = visuals;
        }


        public ISFSObject ToSFSObject()
        {
            ISFSObject obj = new SFSObject();

            obj.PutInt("chainIndex", ChainIndex);
            obj.PutUtfString("chainId", ChainId);

            // Conditions is null only when a null list was passed in. An empty list still writes
            // an empty cons node.
            if (Conditions != null)
            {
                XMLNode cons = new XMLNode("cons");
                foreach (ResolutionConditionDefn condition in Conditions)
                {
                    XMLNode rcd = condition.ToXml();
                    if (rcd != null) cons.AddNode(rcd);
                }

                obj.PutUtfString("conditions", cons.ToString());
            }

            // The details string is always written. With no hits and no effects list it holds an
            // empty details node.
            XMLNode details = new XMLNode("details");

            if (Hits != null)
            {
                XMLNode node = Hits.ToXml();
                if (node != null) details.AddNode(node);
            }

            if (StatusEffects != null)
            {
                XMLNode sefs = new XMLNode("sefs");
                foreach (TargetedStatusEffectDefn tsef in StatusEffects)
                {
                    XMLNode node = tsef.ToXml();
                    if (node != null) sefs.AddNode(node);
                }

                details.AddNode(sefs);
            }

            obj.PutUtfString("details", details.ToString());

            // The visuals key is written only once visuals have been set and produce a node.
            if (Visuals != null)
            {
                XMLNode node = Visuals.ToXml();
                if (node != null) obj.PutUtfString("visuals", node.ToString());
            }

            return obj;
        }
    }
}
