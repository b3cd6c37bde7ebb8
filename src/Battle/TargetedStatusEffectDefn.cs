/*
 * Pairs a status effect definition with a target and converts both to and from a "tsef" XML node.
 * The definition becomes a nested "sed" node and the target a "tar" attribute.
 */
namespace Battle
{
    public struct TargetedStatusEffectDefn
    {
        public const string NodeName = "tsef";

        public readonly StatusEffectDefn Defn;
        public readonly Target Target;

        public TargetedStatusEffectDefn(StatusEffectDefn defn, Target target)
        {
            Defn = defn;
            Target = target;
        }

        public XMLNode ToXml()
        {
            XMLNode node = new XMLNode(NodeName);

            // A null definition is left out of the node, so FromXml then finds no sed node to
            // read.
            if (Defn != null) node.AddNode(Defn.ToXml());

            node.SetAttribute("tar", Target.ToString());

            return node;
        }

        public static TargetedStatusEffectDefn FromXml(XMLNode node)
        {
            // A null or misnamed node gives default(TargetedStatusEffectDefn), with a null
            // definition.
            if (node == null || node.ElementName != NodeName) return default (TargetedStatusEffectDefn);

            return new TargetedStatusEffectDefn(StatusEffectDefn.FromXml(node.GetFirstNodeOfType("sed")),
                                                Target.FromString(node.GetString("tar")));
        }
    }
}
