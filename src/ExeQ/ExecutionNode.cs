using System.Collections.Generic;

namespace ExeQ
{
    /// <summary>
    /// One step of an execution graph. Execute does the node's work and returns the node to go on
    /// with (null ends the graph). Outputs link to other nodes of the same graph by id.
    /// </summary>
    [System.Serializable]
    public abstract class ExecutionNode
    {
        // The names are the "type" attribute of a node in the graph XML.
        public enum Type
        {
            Start,
            Dialogue,
            End,
            Command,
            GiveItem,
            EnterGraph,
            Decision,
            QuestVarCheck,
            GiveQuest,
            UpdateQuestVariable
        }

        /// <summary>
        /// Output number sourceIndex (a choice, or true/false of a test) leads to node targetNodeId.
        /// </summary>
        [System.Serializable]
        public class NodeLink
        {
            public int sourceIndex;
            public int targetNodeId;

            public NodeLink(int sourceIndex, int targetNodeId)
            {
                this.sourceIndex = sourceIndex;
                this.targetNodeId = targetNodeId;
            }
        }

        public int id;
        public Type type;
        public List<NodeLink> outputs = new List<NodeLink>(0);

        public void Init(int id, Type type)
        {
            this.id = id;
            this.type = type;
        }

        public abstract ExecutionNode Execute(ExecutionGraph graph);

        /// <summary>
        /// The node that output linkIndex leads to; null when there is no such output.
        /// </summary>
        protected ExecutionNode GetLinkedNode(ExecutionGraph graph, int linkIndex)
        {
            NodeLink link = FindLink(linkIndex);
            if (link == null)
            {
                return null;
            }
            return graph.FindNode(link.targetNodeId);
        }

        public NodeLink FindLink(int sourceIndex)
        {
            foreach (NodeLink link in outputs)
            {
                if (link.sourceIndex == sourceIndex)
                {
                    return link;
                }
            }
            return null;
        }

        /// <summary>
        /// Reads the outputs: each &lt;out nodeId='n'/&gt; child is the next output in order.
        /// </summary>
        public virtual void FromXML(XMLNode node)
        {
            foreach (XMLNode outNode in node.GetNodesOfType("out"))
            {
                int? target = outNode.GetInteger("nodeId");
                if (target.HasValue)
                {
                    outputs.Add(new NodeLink(outputs.Count, target.Value));
                }
            }
        }

        public virtual XMLNode ToXML()
        {
            XMLNode node = new XMLNode("node");
            node.SetAttribute("id", id.ToString());
            node.SetAttribute("type", type.ToString());
            foreach (NodeLink link in outputs)
            {
                XMLNode outNode = new XMLNode("out");
                outNode.SetAttribute("nodeId", link.targetNodeId.ToString());
                node.AddNode(outNode);
            }
            return node;
        }
    }
}
