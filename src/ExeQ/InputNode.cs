namespace ExeQ
{
    /// <summary>
    /// A node that waits for the player (a line of dialogue, an item handed over). Running the
    /// graph stops on it; the player's answer picks the output to go on with.
    /// </summary>
    public abstract class InputNode : ExecutionNode
    {
        public override ExecutionNode Execute(ExecutionGraph graph)
        {
            return this;
        }
    }
}
