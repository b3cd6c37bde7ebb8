namespace ExeQ
{
    /// <summary>
    /// Plays another graph inside this one (type 'EnterGraph'). The owning graph runs Graph from
    /// its start; when Graph ends, Execute goes on along output 0.
    /// </summary>
    public class EnterGraphNode : ExecutionNode
    {
        public ExecutionGraph Graph { get; set; }

        public EnterGraphNode()
        {
            type = Type.EnterGraph;
        }

        public override ExecutionNode Execute(ExecutionGraph graph)
        {
            return GetLinkedNode(graph, 0);
        }
    }
}
