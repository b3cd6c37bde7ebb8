/*
 * Tracks where comparison engine answer nodes sit. It holds a map from node id to picket position,
 * the answer node controllers by id, and the picket handlers by picket identifier. Saved positions
 * are loaded with UpdateNodePosition and controllers are registered with AddAnswerNode.
 * MapAnswerPositions then hands each node to the picket whose identifier equals its position.
 * ToXML writes the positions back, preferring each controller's live assignment.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvleNex
{
    public class ComparisonEngineNodesContainer
    {
        /// <summary>
        /// Position 0 marks a node that is on no picket; UpdateNodePosition writes it when it
        /// evicts a node.
        /// </summary>
        private Dictionary<int, int> NodeIdToAssignedPosDic = new Dictionary<int, int>();
        private Dictionary<int, PicketHandler> PicketIdToHandlerDic = new Dictionary<int, PicketHandler>();
        private Dictionary<int, AnswerNodeController> NodeIdToControllerDic = new Dictionary<int, AnswerNodeController>();

        /// <summary>
        /// Keeps each nonzero position held by one node: any other node already at that position is
        /// set to 0 and a warning is logged. Example: {5:3}, then UpdateNodePosition(7, 3) gives
        /// {5:0, 7:3}. The loop runs over a ToList copy so that entries can be written while
        /// iterating.
        /// </summary>
        public void UpdateNodePosition(int nodeId, int position)
        {
            //making sure that old node id entries are removed when node gets moved.
            foreach (var answer in NodeIdToAssignedPosDic.ToList())
            {
                if (answer.Value == position)
                {
                    NodeIdToAssignedPosDic[answer.Key] = 0;
                    UnityEngine.Debug.LogWarning(
                        string.Format("While updating position of node {0} to {1}, removed exisitng node {2}", nodeId, position, answer.Key));
                }
            }
            NodeIdToAssignedPosDic[nodeId] = position;
        }

        public void AddAnswerNode(AnswerNodeController node)
        {
            if (node == null)
            {
                return;
            }

            var nodeId = node.ReturnIdentifer();

            // Negative identifiers are ignored. Otherwise a position loaded earlier is copied onto
            // the controller, and a later registration under the same id replaces the earlier one.
            if (nodeId < 0)
            {
                return;
            }

            if (NodeIdToAssignedPosDic.ContainsKey(nodeId))
            {
                node.PicketAnswerNodeAssignedTo = NodeIdToAssignedPosDic[nodeId];
            }

            NodeIdToControllerDic[nodeId] = node;
        }

        public bool MapAnswerPositions()
        {
            //Populate pickets
            var pickets = UnityEngine.GameObject.FindGameObjectsWithTag("Picket");

            foreach (var picket in pickets)
            {
                var pHandler = picket.GetComponent<PicketHandler>();
                PicketIdToHandlerDic[pHandler.PicketIdentifier] = pHandler;
            }

            //For the node
            foreach (var item in PicketIdToHandlerDic)
            {
                //Map new positions to pickets
                foreach (var pnodesPos in NodeIdToAssignedPosDic)
                {
                    if (item.Key != pnodesPos.Value)
                    {
                        continue;
                    }
                    UnityEngine.Debug.Log(pnodesPos.Key);
                    // Every node id whose position matches a picket must have been registered
                    // through AddAnswerNode, or this lookup throws KeyNotFoundException.
                    var node = NodeIdToControllerDic[pnodesPos.Key];
                    item.Value.PassParameters(node);
                }
            }
            return true;
        }

        public XMLNode ToXML()
        {
            // Produces userDet > ComparisonStructure > item(Reference, Position), the shape that
            // UserComparisonEngineData reads back.
            var result = new XMLNode("userDet");
            var comparisonNode = new XMLNode("ComparisonStructure");
            result.AddNode(comparisonNode);
            foreach(var nodePosPaire in NodeIdToAssignedPosDic)
            {
                var nodeRef = new XMLNode("item");
                int position = nodePosPaire.Value;
                // A registered controller's current assignment overrides the stored value.
                // Example: stored {4:2} with controller 4 assigned to 6 writes Reference 4 and
                // Position 6.
                if(NodeIdToControllerDic.ContainsKey(nodePosPaire.Key))
                {
                    position = NodeIdToControllerDic[nodePosPaire.Key].PicketAnswerNodeAssignedTo;
                }
                nodeRef.SetAttribute("Reference", nodePosPaire.Key.ToString());
                nodeRef.SetAttribute("Position", position.ToString());
                comparisonNode.AddNode(nodeRef);
            }
            return result;
        }
    }
}
