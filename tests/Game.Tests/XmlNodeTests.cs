/*
 * Checks the Xml parser on both attribute quote styles, entities, CDATA and parent links, and that
 * a node built in code and written by ToString parses back to the same values.
 */
using Xml;
using Xunit;

public class XmlNodeTests
{
    [Fact]
    public void ParsesElementsAttributesAndText()
    {
        // The CDATA section holds a raw "<", which must come through as plain text.
        XMLNode room = XMLNodeHandler.convert(
            "<room key='NML' name=\"A &amp; B\">\n  <prop key='p1' state='open'/>\n  <prop key='p2'><details><![CDATA[x < y]]></details></prop>\n</room>");

        Assert.Equal("room", room.ElementName);
        Assert.Equal("A & B", room.GetString("name"));
        Assert.Equal(2, room.GetNodesOfType("prop").Count);
        Assert.Equal("open", room.GetNodesOfType("prop")[0].GetString("state"));
        XMLNode p2 = room.GetNodesOfType("prop")[1];
        Assert.Equal("x < y", p2.GetFirstNodeOfType("details").Text);
        // A child node links back to the element that encloses it.
        Assert.Same(room, p2.ParentNode);
    }

    [Fact]
    public void WrittenNodeParsesBack()
    {
        XMLNode node = new XMLNode("uitem");
        node.SetAttribute("itemkey", "CUR_RP");
        // The apostrophe, ampersand and angle brackets must be escaped by ToString for the round
        // trip to hold.
        node.SetAttribute("name", "O'Neil & <co>");
        node.AddTextNode("note", "multi\nline");

        XMLNode back = XMLNodeHandler.convert(node.ToString());

        Assert.Equal("CUR_RP", back.GetString("itemkey"));
        Assert.Equal("O'Neil & <co>", back.GetString("name"));
        Assert.Equal("multi\nline", back.GetTextNode("note"));
    }
}
