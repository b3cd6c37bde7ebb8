/*
 * Holds named colours and converts them to and from XML: ToXml writes a "cp" node with one "c"
 * child per entry, carrying r, g, b and a as invariant-culture floats plus a key attribute, and
 * FromXml reads those children back.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Globalization;

public class ColorPack
{
	public Dictionary<string, Color> colors;
	
	public ColorPack()
	{
		colors = new Dictionary<string, Color>();
	}
	
	/// <summary>
	/// Maps 0–255 channels to 0–1 floats, so RgbToColor(255, 128) gives about (1, 0.502, 1, 1).
	/// </summary>
	public static Color RgbToColor(int r=255, int g=255, int b=255, int a=255)
	{
		var rOut = r/255.0f;
		var gOut = g/255.0f;
		var bOut = b/255.0f;
		var aOut = a/255.0f;
		var color = new Color(rOut, gOut, bOut, aOut);
		return color;
	}

	public XMLNode ToXml()
	{
		var packageNode = new XMLNode("cp");

		foreach (var key in colors.Keys)
		{
			var value = colors[key];
			var node = ColorToNode(value);  
			node.SetAttribute("key", key);
			
			packageNode.AddNode(node);
		}
		
		return packageNode;	
	}

	public static XMLNode ColorToNode(Color color)
	{
		var node = new XMLNode("c");
		
		node.SetAttribute("r", color.r.ToString(CultureInfo.InvariantCulture));
		node.SetAttribute("g", color.g.ToString(CultureInfo.InvariantCulture));
		node.SetAttribute("b", color.b.ToString(CultureInfo.InvariantCulture));
		node.SetAttribute("a", color.a.ToString(CultureInfo.InvariantCulture));

		return node;
	}
	
	/// <summary>
	/// Starts from an empty dictionary; a repeated key makes Dictionary.Add throw.
	/// </summary>
	public void FromXml(XMLNode packageNode)
	{
		colors = new Dictionary<string, Color>();
		
		foreach (var node in packageNode.GetNodesOfType("c") )
		{
			colors.Add(node.GetString("key"), NodeToColor(node));
		}
	}

	/// <summary>
	/// Missing channels read as 0, so a node with no a attribute gives a fully transparent colour.
	/// </summary>
	public static Color NodeToColor(XMLNode node)
	{
		return new Color
		{
			r = (float)node.GetDouble("r", 0.0),  
			g = (float)node.GetDouble("g", 0.0),  
			b = (float)node.GetDouble("b", 0.0),  
			a = (float)node.GetDouble("a", 0.0)  
		};
	}

	/// <summary>
	/// A null node yields an empty pack rather than an exception.
	/// </summary>
	public static ColorPack CreateFromNode(XMLNode node)
	{
		var cP = new ColorPack();
		if (node != null )
		{
			cP.FromXml(node);
		}
		
		return cP;
	}
}
