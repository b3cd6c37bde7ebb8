using System;
using System.Collections.Generic;
using UnityEngine;
using QuestSystem;

namespace ExeQ
{
    /// <summary>
    /// A dialogue as a graph of nodes, read from an &lt;exeq&gt; (or &lt;exg&gt;) element:
    ///   &lt;exeq name='..' key='..' npc='..' initial='true'&gt; &lt;node id='0' type='Start'&gt;...&lt;/exeq&gt;
    /// NextInputNode runs the graph from node to node until one waits for the player (an
    /// InputNode) and returns it; null means the graph has ended. The graph remembers whether the
    /// player has seen it and played it to the end (ToUserXML/FromUserXML).
    /// </summary>
    public class ExecutionGraph
    {
        public const string NodeName = "exeq";
        public const string GraphCompleteEvent = "GraphComplete";

        public string name = string.Empty;
        public string graphKey = string.Empty;
        public string npcKey;
        public bool isInitial;

        public bool CompletedByPlayer { get; private set; }
        public bool HasSeenPlayer { get; private set; }

        private List<ExecutionNode> nodes = new List<ExecutionNode>(0);
        private Dictionary<int, ExecutionNode> nodesById = new Dictionary<int, ExecutionNode>(0);
        private XMLNode definition;

        private bool started;
        private ExecutionNode currNode;
        // The graph an EnterGraphNode is playing; while set, it answers for this one.
        private ExecutionGraph subGraph;

        /// <summary>
        /// The node the player is at (inside an entered graph, that graph's node).
        /// </summary>
        public ExecutionNode CurrNode
        {
            get { return subGraph != null ? subGraph.CurrNode : currNode; }
        }

        public void AddNode(ExecutionNode node)
        {
            nodes.Add(node);
            nodesById[node.id] = node;
        }

        /// <summary>
        /// A node of the graph the player is in (see CurrNode); null if there is none with that id.
        /// </summary>
        public ExecutionNode GetNode(int id)
        {
            return subGraph != null ? subGraph.GetNode(id) : FindNode(id);
        }

        /// <summary>
        /// A node of this graph itself.
        /// </summary>
        public ExecutionNode FindNode(int id)
        {
            ExecutionNode node;
            nodesById.TryGetValue(id, out node);
            return node;
        }

        /// <summary>
        /// The first 'Start' node, else the first node.
        /// </summary>
        private ExecutionNode StartNode
        {
            get
            {
                foreach (ExecutionNode node in nodes)
                {
                    if (node.type == ExecutionNode.Type.Start)
                    {
                        return node;
                    }
                }
                return nodes.Count > 0 ? nodes[0] : null;
            }
        }

        #region Running
        /// <summary>
        /// A look ahead: the first node from the start that would wait for the player, following
        /// output 0 past the other nodes. Nothing is run and the graph's state stays as it is.
        /// </summary>
        public InputNode NextInputNode()
        {
            HashSet<ExecutionNode> visited = new HashSet<ExecutionNode>();
            ExecutionNode node = StartNode;
            while (node != null && visited.Add(node))
            {
                if (node is InputNode)
                {
                    return (InputNode)node;
                }
                if (node.type == ExecutionNode.Type.End)
                {
                    return null;
                }
                EnterGraphNode enter = node as EnterGraphNode;
                if (enter != null && enter.Graph != null)
                {
                    InputNode inner = enter.Graph.NextInputNode();
                    if (inner != null)
                    {
                        return inner;
                    }
                }
                ExecutionNode.NodeLink link = node.FindLink(0);
                node = link != null ? FindNode(link.targetNodeId) : null;
            }
            return null;
        }

        /// <summary>
        /// restart (or a graph not yet started): runs from the start. Otherwise goes on as the
        /// player's first answer would.
        /// </summary>
        public InputNode NextInputNode(bool restart)
        {
            if (restart || !started)
            {
                started = true;
                subGraph = null;
                currNode = null;
                return Run(StartNode);
            }
            return NextInputNode(0);
        }

        /// <summary>
        /// Goes on from the current node along the player's answer (output choice; a line with
        /// fewer outputs than answers goes on along output 0) and returns the next node that waits
        /// for the player, or null when the graph ends.
        /// </summary>
        public InputNode NextInputNode(int choice)
        {
            if (!started)
            {
                return NextInputNode(true);
            }

            if (subGraph != null)
            {
                InputNode inner = subGraph.NextInputNode(choice);
                if (inner != null)
                {
                    return inner;
                }
                // The entered graph has ended: on with the node after the EnterGraphNode.
                subGraph = null;
                return Run(currNode.Execute(this));
            }

            if (currNode == null || currNode.type == ExecutionNode.Type.End)
            {
                return null;
            }

            ExecutionNode.NodeLink link = currNode.FindLink(choice);
            if (link == null)
            {
                link = currNode.FindLink(0);
            }
            return Run(link != null ? FindNode(link.targetNodeId) : null);
        }

        private InputNode Run(ExecutionNode node)
        {
            while (node != null)
            {
                currNode = node;
                if (node is InputNode)
                {
                    HasSeenPlayer = true;
                    return (InputNode)node;
                }
                if (node.type == ExecutionNode.Type.End)
                {
                    break;
                }

                EnterGraphNode enter = node as EnterGraphNode;
                if (enter != null && enter.Graph != null)
                {
                    InputNode inner = enter.Graph.NextInputNode(true);
                    if (inner != null)
                    {
                        subGraph = enter.Graph;
                        HasSeenPlayer = true;
                        return inner;
                    }
                }

                node = node.Execute(this);
            }

            Complete();
            return null;
        }

        private void Complete()
        {
            CompletedByPlayer = true;
            if (QuestManager.IsCreated && !string.IsNullOrEmpty(graphKey))
            {
                QuestManager.Instance.ProcessEvent(new QuestEvent(GraphCompleteEvent, graphKey));
            }
        }
        #endregion

        #region XML
        public void FromXML(XMLNode xml)
        {
            definition = xml;
            name = xml.GetString("name", string.Empty);
            graphKey = xml.GetString("key", name);
            npcKey = xml.GetString("npc");
            isInitial = xml.GetBoolean("initial", false);

            foreach (XMLNode nodeXml in xml.GetNodesOfType("node"))
            {
                ExecutionNode node = CreateNode(nodeXml);
                if (node != null)
                {
                    AddNode(node);
                }
            }
        }

        private ExecutionNode CreateNode(XMLNode xml)
        {
            int id = xml.GetInteger("id", nodes.Count);
            string typeName = xml.GetString("type", string.Empty);
            ExecutionNode.Type type;
            if (!Enum.IsDefined(typeof(ExecutionNode.Type), typeName))
            {
                Debug.LogError("[ExeQ] Graph " + name + ": node " + id + " has an unknown type [" + typeName + "]");
                return null;
            }
            type = (ExecutionNode.Type)Enum.Parse(typeof(ExecutionNode.Type), typeName);

            ExecutionNode node;
            switch (type)
            {
            case ExecutionNode.Type.Start:
                node = new StartNode();
                break;
            case ExecutionNode.Type.Dialogue:
                node = new ConversationNode();
                break;
            case ExecutionNode.Type.End:
                node = new EndNode();
                break;
            case ExecutionNode.Type.Command:
                node = new CommandNode();
                break;
            case ExecutionNode.Type.GiveItem:
                node = new GiveItemNode();
                break;
            case ExecutionNode.Type.EnterGraph:
                node = new EnterGraphNode();
                break;
            case ExecutionNode.Type.Decision:
                DecisionNode decision = new DecisionNode();
                foreach (XMLNode testXml in xml.GetNodesOfType("test"))
                {
                    decision.tests.Add(DecisionTest.FromXML(testXml));
                }
                node = decision;
                break;
            case ExecutionNode.Type.QuestVarCheck:
                node = new QuestVarCheckNode(xml.GetString("quest"), xml.GetString("var"), xml.GetString("value"));
                break;
            case ExecutionNode.Type.GiveQuest:
                node = new GiveQuestNode(xml.GetString("quest"));
                break;
            default:
                node = new UpdateQuestVariableNode(xml.GetString("quest"), xml.GetString("var"), xml.GetString("value"));
                break;
            }

            node.Init(id, type);
            node.FromXML(xml);
            return node;
        }

        /// <summary>
        /// The definition: the XML the graph was read from, or, for a graph built in code, its nodes.
        /// </summary>
        public XMLNode ToXML()
        {
            if (definition != null)
            {
                return definition.Copy();
            }

            XMLNode xml = new XMLNode(NodeName);
            xml.SetAttribute("name", name);
            xml.SetAttribute("key", graphKey);
            if (!string.IsNullOrEmpty(npcKey))
            {
                xml.SetAttribute("npc", npcKey);
            }
            if (isInitial)
            {
                xml.SetAttribute("initial", "true");
            }
            foreach (ExecutionNode node in nodes)
            {
                xml.AddNode(node.ToXML());
            }
            return xml;
        }

        /// <summary>
        /// The player's progress: &lt;exeq key='graphKey' seen='True' completed='False'/&gt;.
        /// </summary>
        public XMLNode ToUserXML()
        {
            XMLNode xml = new XMLNode(NodeName);
            xml.SetAttribute("key", graphKey);
            xml.SetAttribute("seen", HasSeenPlayer.ToString());
            xml.SetAttribute("completed", CompletedByPlayer.ToString());
            return xml;
        }

        public void FromUserXML(XMLNode xml)
        {
            CompletedByPlayer = xml.GetBoolean("completed", false);
            HasSeenPlayer = xml.GetBoolean("seen", CompletedByPlayer);
        }
        #endregion
    }
}
