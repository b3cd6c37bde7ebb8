/*
 * Reads and writes hit definitions as XML. TargetedHitDefn is one hit's target, damage range and
 * splash damage multiplier, stored as attributes of a "thd" node. TargetedHitsDefn is a hit count
 * with a default hit plus per-hit overrides, stored as a "thds" node that holds the default "thd"
 * node and any "hod" nodes. In each type, FromXml reads back what ToXml writes, with the damage
 * kept in DamageDefn's colon text form.
 */
namespace Battle
{
    public struct TargetedHitDefn
    {
        public const string NodeName = "thd";

        /// <summary>
        /// Used when the mul attribute is absent and by Default, so splash damage is scaled by 1
        /// unless a value is given.
        /// </summary>
        private const float DefaultSplashDamageMultiplier = 1;

        public readonly Target Target;
        public readonly DamageDefn Damage;
        public readonly float SplashDamageMultiplier;

        public TargetedHitDefn(Target target, DamageDefn damage, float splashDamageMulitplier)
        {
            Target = target;
            Damage = damage;
            SplashDamageMultiplier = splashDamageMulitplier;
        }
        private static TargetedHitDefn Default()
        {
            return new TargetedHitDefn(Target.Default(), DamageDefn.Default(), DefaultSplashDamageMultiplier);
        }

        public XMLNode ToXml()
        {
            XMLNode node = new XMLNode(NodeName);
            node.SetAttribute("tar", Target.ToString());
            node.SetAttribute("dam", Damage.ToString());
            node.SetAttribute("mul", SplashDamageMultiplier.ToString());

            return node;
        }

        public static TargetedHitDefn FromXml(XMLNode node)
        {
            // A null or misnamed node gives default(TargetedHitDefn), with every field at its type
            // default. Its multiplier is therefore 0, not the 1 that Default() uses.
            if (node == null || node.ElementName != NodeName) return default(TargetedHitDefn);

            return new TargetedHitDefn(Target.FromString(node.GetString("tar")),
                                       DamageDefn.FromString(node.GetString("dam")),
                                       (float)node.GetDouble("mul", DefaultSplashDamageMultiplier));
        }
    }

    public class TargetedHitsDefn
    {
        public const string NodeName = "thds";

        public readonly int HitCount;
        public readonly TargetedHitDefn DefaultHit;

        public TargetedHitsDefn(int hitCount, TargetedHitDefn defaultHit)
        {
            HitCount = hitCount;
            DefaultHit = defaultHit;
        }

        /// <summary>
        /// Filled after construction, by FromXml or by callers. Each override pairs a hit number
        /// with a replacement hit.
        /// </summary>
        public System.Collections.Generic.List<HitOverrideDefn> HitOverrides = new System.Collections.Generic.List<HitOverrideDefn>();

        public XMLNode ToXml()
        {
            XMLNode node = new XMLNode(NodeName);
            node.SetAttribute("cnt", HitCount.ToString());
            node.AddNode(DefaultHit.ToXml());
            // The overrides are written after the default hit, in list order.
            foreach (HitOverrideDefn ho in HitOverrides)
            {
                node.AddNode(ho.ToXml());
            }

            return node;
        }

        public static TargetedHitsDefn FromXml(XMLNode node)
        {
            if (node == null || node.ElementName != NodeName) return null;

            // 1 is passed as the fallback hit count when cnt is absent.
            TargetedHitsDefn hits = new TargetedHitsDefn(node.GetInteger("cnt", 1),
                                                         TargetedHitDefn.FromXml(node.GetFirstNodeOfType(TargetedHitDefn.NodeName)));

            System.Collections.Generic.List<XMLNode> overrides = node.GetNodesOfType(HitOverrideDefn.NodeName);
            foreach (XMLNode ho in overrides)
            {
                hits.HitOverrides.Add(HitOverrideDefn.FromXml(ho));
            }

            return hits;
        }
    }
}
