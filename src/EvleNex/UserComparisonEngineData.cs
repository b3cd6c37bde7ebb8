/*
 * Per-user comparison engine state: which answer node sits on which picket. It writes the lazily
 * created ComparisonEngineNodesContainer into the details node. It rebuilds it from the userDet >
 * ComparisonStructure > item nodes that the container's ToXML produces.
 */
namespace EvleNex
{
    #region Implementations
    public class UserComparisonEngineData : UserActivityData
    {
        private const string ComparisonEngineNodeName = "ComparisonStructure";
        private const string PicketStateNodeName = "item";
        private const string PicketIdAttrName = "Reference";
        private const string PicketPosAttrName = "Position";
        private ComparisonEngineNodesContainer picketStates = null;
        /// <summary>
        /// Created on first access, so callers never get null.
        /// </summary>
        public ComparisonEngineNodesContainer PicketStates
        {
            get
            {
                if (picketStates == null)
                {
                    picketStates = new ComparisonEngineNodesContainer();
                }
                return picketStates;
            }
        }

        protected override void AddToDetailsNode(XMLNode node)
        {
            if (node == null || PicketStates == null)
            {
                return;
            }
            // Positions come from ToXML, which prefers live controller assignments over stored
            // ones.
            node.AddNode(PicketStates.ToXML());
        }

        protected override void FillWithDetailsNode(XMLNode node)
        {
            if (node == null)
            {
                return;
            }

            var userDetNode = node.GetFirstNodeOfType("userDet");
            if (userDetNode == null)
            {
                return;
            }

            var comparisonNode = userDetNode.GetFirstNodeOfType(ComparisonEngineNodeName);
            if (comparisonNode == null)
            {
                return;
            }

            // Items are loaded through UpdateNodePosition, so existing entries are kept, and a
            // later item with the same position sets the earlier node to 0. int.Parse throws if
            // Reference or Position is missing or is not an integer.
            var nodesDets = comparisonNode.GetNodesOfType(PicketStateNodeName);

            foreach (var nodeRefNode in nodesDets)
            {
                PicketStates.UpdateNodePosition( 
                    int.Parse(nodeRefNode.GetAttribute(PicketIdAttrName)),
                    int.Parse(nodeRefNode.GetAttribute(PicketPosAttrName)));
            }
        }
    }
    #endregion
}
