/*
 * An immutable line of task description text with done and active flags. It is written to and read
 * from a "desc" XML node whose flags are bool.ToString strings such as "True".
 */
namespace QuestSystem
{
    public class QuestTaskDescription
    {
        public const string NodeName = "desc";

        public readonly string Text;
        public readonly bool IsComplete;
        public readonly bool IsActiveTask;

        public QuestTaskDescription(string text, bool isComplete, bool isActiveTask)
        {
            Text = text;
            IsComplete = isComplete;
            IsActiveTask = isActiveTask;
        }

        public XMLNode ToXml()
        {
            var n = new XMLNode(NodeName);
            n.AddTextNode("text", Text);
            n.SetAttribute("done", IsComplete.ToString());
            n.SetAttribute("active", IsActiveTask.ToString());
            return n;
        }

        public static QuestTaskDescription FromXml(XMLNode n)
        {
            // Returns null for a null node or any other element name. Missing flags read as false.
            if (null == n || n.ElementName != NodeName)
                return null;

            return new QuestTaskDescription(n.GetTextNode("text"), n.GetBoolean("done", false), n.GetBoolean("active", false));
        }
    }
}
