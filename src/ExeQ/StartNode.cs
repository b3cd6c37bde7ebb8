namespace ExeQ
{
    /// <summary>
    /// The entry of a graph (type 'Start'): goes straight on along output 0.
    /// </summary>
    public class StartNode : ExecutionNode
    {
        public StartNode()
        {
            type = Type.Start;
        }

        public override ExecutionNode Execute(ExecutionGraph graph)
        {
            return GetLinkedNode(graph, 0);
        }
    }
}
