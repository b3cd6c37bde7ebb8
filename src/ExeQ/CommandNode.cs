namespace ExeQ
{
    /// <summary>
    /// Runs console commands (type 'Command', text of &lt;commands&gt;, one per line, e.g.
    /// StartQuest(key)) through the CommandManager, then goes on along output 0.
    /// </summary>
    public class CommandNode : ExecutionNode
    {
        public string commands;

        public CommandNode()
        {
            type = Type.Command;
        }

        public override ExecutionNode Execute(ExecutionGraph graph)
        {
            if (!string.IsNullOrEmpty(commands))
            {
                CommandManager.Instance.ExecuteCommands(commands);
            }
            return GetLinkedNode(graph, 0);
        }

        public override void FromXML(XMLNode node)
        {
            base.FromXML(node);
            commands = node.GetTextNode("commands");
        }

        public override XMLNode ToXML()
        {
            XMLNode node = base.ToXML();
            node.AddTextNode("commands", commands);
            return node;
        }
    }
}
