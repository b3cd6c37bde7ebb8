/*
 * Pairs a hit number with a targeted hit definition and converts the pair to and from a "hod" XML
 * node, which has a "num" attribute and a nested hit node.
 */
namespace Battle
{
    public class HitOverrideDefn
    {
        public const string NodeName = "hod";

        public readonly int HitNum;
        public readonly TargetedHitDefn Hit;

        public HitOverrideDefn(int hitNum, TargetedHitDefn hit)
        {
            HitNum = hitNum;
            Hit = hit;
        }

        public XMLNode ToXml()
        {
            XMLNode node = new XMLNode(NodeName);
            node.SetAttribute("num", HitNum.ToString());
            node.AddNode(Hit.ToXml());

            return node;
        }

        public static HitOverrideDefn FromXml(XMLNode node)
        {
            // A null or wrongly named node gives null. -1 is passed as the fallback for a missing
            // num attribute.
            if (node == null || node.ElementName != NodeName) return null;

            return new HitOverrideDefn(node.GetInteger("num", -1), TargetedHitDefn.FromXml(node.GetFirstNodeOfType(TargetedHitDefn.NodeName)));
        }
    }
}
