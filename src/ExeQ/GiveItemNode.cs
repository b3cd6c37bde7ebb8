namespace ExeQ
{
    /// <summary>
    /// Hands the player an item during a dialogue (type 'GiveItem', attributes item and amount).
    /// The dialogue shows it and goes on along output 0 once the player has seen it.
    /// </summary>
    public class GiveItemNode : InputNode
    {
        public string ItemKey;
        public int Amount = 1;

        public GiveItemNode()
        {
            type = Type.GiveItem;
        }

        public override void FromXML(XMLNode node)
        {
            base.FromXML(node);
            ItemKey = node.GetString("item");
            Amount = node.GetInteger("amount", 1);
        }

        public override XMLNode ToXML()
        {
            XMLNode node = base.ToXML();
            node.SetAttribute("item", ItemKey);
            node.SetAttribute("amount", Amount.ToString());
            return node;
        }
    }
}
