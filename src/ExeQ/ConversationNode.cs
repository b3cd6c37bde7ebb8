using System.Collections.Generic;

namespace ExeQ
{
    /// <summary>
    /// A line of dialogue (type 'Dialogue'). choices are the answers offered to the player;
    /// choicesText, where given, is what the player then says for that answer. Answer i follows
    /// output i.
    /// </summary>
    public class ConversationNode : InputNode
    {
        public string conversationText = string.Empty;
        public string emotion = string.Empty;
        public List<string> choices = new List<string>(0);
        public List<string> choicesText = new List<string>(0);

        public ConversationNode()
        {
            type = Type.Dialogue;
        }

        public ConversationNode(string conversationText, List<string> choices, List<string> choicesText) : this()
        {
            this.conversationText = conversationText ?? string.Empty;
            this.choices = choices ?? new List<string>(0);
            this.choicesText = choicesText ?? new List<string>(0);
        }

        /// <summary>
        /// &lt;text&gt;, the emotion attribute, &lt;choice&gt; and &lt;choiceText&gt; children. A
        /// choice with a nodeId attribute links its own output when no &lt;out&gt; gave one.
        /// </summary>
        public override void FromXML(XMLNode node)
        {
            base.FromXML(node);
            conversationText = node.GetTextNode("text") ?? string.Empty;
            emotion = node.GetString("emotion", string.Empty);

            List<XMLNode> choiceNodes = node.GetNodesOfType("choice");
            for (int i = 0; i < choiceNodes.Count; i++)
            {
                choices.Add(choiceNodes[i].Text ?? string.Empty);
                int? target = choiceNodes[i].GetInteger("nodeId");
                if (target.HasValue && FindLink(i) == null)
                {
                    outputs.Add(new NodeLink(i, target.Value));
                }
            }
            foreach (XMLNode textNode in node.GetNodesOfType("choiceText"))
            {
                choicesText.Add(textNode.Text ?? string.Empty);
            }
        }

        public override XMLNode ToXML()
        {
            XMLNode node = base.ToXML();
            if (!string.IsNullOrEmpty(emotion))
            {
                node.SetAttribute("emotion", emotion);
            }
            node.AddTextNode("text", conversationText);
            foreach (string choice in choices)
            {
                node.AddTextNode("choice", choice);
            }
            foreach (string text in choicesText)
            {
                node.AddTextNode("choiceText", text);
            }
            return node;
        }
    }
}
