namespace ExeQ
{
    /// <summary>
    /// The end of a graph (type 'End'): reaching it completes the graph.
    /// </summary>
    public class EndNode : ExecutionNode
    {
        public EndNode()
        {
            type = Type.End;
        }

        public override ExecutionNode Execute(ExecutionGraph graph)
        {
            return null;
        }
    }
}
