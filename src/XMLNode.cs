/*
 * Holds one XML element in memory: its name, a string attribute map, inner text, and child
 * elements grouped by element name, with a back link to the parent. Children are attached with
 * AddNode, which sets that link, and are read back by name. ToString writes the subtree
 * recursively, and Copy parses that text back through Xml.XMLNodeHandler to build a separate tree.
 * The typed getters read attribute strings and convert them to integers, doubles, booleans, enums,
 * Unity vectors and animation keyframes.
 */
using UnityEngine;
using System.Text;
using System.Collections.Generic;
using System;
using System.Xml;
using System.Security;
using System.Globalization;


public class XMLNode  {

	private string elementName;
	private XMLNode parentNode;
	
	private Dictionary<string, string> attributes; // a simple dictionary of values
	private string text; // the inside text of this node
	/// <summary>
	/// Created on the first AddNode, so a node without children keeps it null and every reader
	/// checks for that.
	/// </summary>
	private Dictionary<string, List<XMLNode>> subNodes = null; // child nodes grouped by element name
	

	/// <summary>
	/// Nodes built without a name are called "NONE" until ElementName is set.
	/// </summary>
	public XMLNode() : this( "NONE" ) {
	}
	
	public XMLNode( string name ) {
		elementName = name;
		parentNode = null;
		
		attributes = new Dictionary<string, string>();
	}
	
	public string ElementName {
		get { return elementName; }
		set { elementName = value; }
	}
	
	
	//--------------------------------------------------------------------------
	// Parents / Sub-nodes
	//--------------------------------------------------------------------------
	
	public XMLNode ParentNode {
		get { return parentNode; }
		set { parentNode = value; }
	}

	public void AddNode( XMLNode node ) {
		if ( node == null ) {
			return;
		}
		
		if ( subNodes == null ) {
			subNodes = new Dictionary<string, List<XMLNode>>();
		}
		
		List< XMLNode > subSubNodes;
		// A child is filed under the name it has at this moment; renaming it later leaves it under
		// the old key, and RemoveNode, which looks up the current name, will then not find it.
		subNodes.TryGetValue( node.ElementName, out subSubNodes );
		
		if ( subSubNodes == null ) {
			subSubNodes = new List<XMLNode>();
			subNodes.Add( node.ElementName, subSubNodes );
		}
		subSubNodes.Add(node);
		
		node.parentNode = this;
	}
	
	public void RemoveNode( XMLNode node ) {
		if ( node == null ) {
			return;
		}
		
		if ( subNodes != null ) {
			List< XMLNode > list;
			subNodes.TryGetValue( node.ElementName, out list );
			
			if ( list != null ) {
				list.Remove( node );
			}
		}
	}
	
	
	//--------------------------------------------------------------------
	// Node Query & manipulation
	//--------------------------------------------------------------------
	public void AddTextNode( string nodeName, string text ) {
		XMLNode node = new XMLNode( nodeName );
		node.Text = text;
		AddNode( node );
	}
	
	public string GetTextNode( string nodeName ) {
		XMLNode node = GetFirstNodeOfType( nodeName );
		return (node != null) ? node.Text : null;
	}
	
	/// <summary>
	/// When children of that name exist, the stored list itself is returned, so changes to it
	/// change this node; otherwise a new empty list is returned, never null.
	/// </summary>
	public List< XMLNode > GetNodesOfType( string elementName ) {
		List< XMLNode > headLines = null;
		
		if ( subNodes != null ) {
			subNodes.TryGetValue( elementName, out headLines );
		}
		
		//return empty list
		if ( headLines == null ) {
			headLines = new List< XMLNode >();
		}
		
		return headLines;
	}
	
	public XMLNode GetFirstNodeOfType( string elementName ) {
		if ( subNodes == null ) {
			return null;
		}
		
		List< XMLNode > headLines= null;
		subNodes.TryGetValue( elementName, out headLines );
		
		// Only the first child added under that name is returned.
		if ( headLines != null && headLines.Count > 0 ) {
			return headLines[ 0 ];
		}
		
		return null;
	}

	public void RemoveAttribute( string name ) {
		if ( attributes != null ) { 
			attributes.Remove(name);
		}
	}
	
   /**
   * Set an attribute on the message. Null values are ignored.
   */
	public void SetAttribute( string name, string value ) {
		if ( attributes == null ) {
			attributes = new Dictionary<string,string>();
		}
		
		if ( value != null ) {
			attributes[ name ] = value;
		}
	}
	

	public string GetAttribute(string name) {
		string returnValue = null;
		
		if ( attributes == null ) {
			return returnValue;
		}
		attributes.TryGetValue( name, out returnValue );
		
		return returnValue;
	}
	
	public Dictionary< string, string > Attributes {
		get { return attributes; }
		set { attributes = value; }
	}
	
	public string Text {
		get { return text; }
		set { text = value; }
	}
	
	public XMLNode Copy() {
		// Writes this node without formatting and parses the text again, so the copy shares no
		// nodes with this one; whitespace-only text is lost because ToString does not write it.
		return Xml.XMLNodeHandler.convert( ToString() );
	}
	
	
	public string ToString() {
		return ToString( false );
	}
	
	public string ToString( bool nicelyFormatted ) {
		int indentLevel = 0;
		return this.ToString( nicelyFormatted, ref indentLevel );
	}
	
	/// <summary>
	/// indentLevel is shared by reference: the parent raises it before each child call and each
	/// call lowers it on exit, so a child at depth d is indented d*3 spaces. Example: root at 0,
	/// its child at 3, a grandchild at 6, and the root's closing tag back at 0.
	/// </summary>
	private string ToString( bool nicelyFormatted, ref int indentLevel ) {
		StringBuilder buffer = new StringBuilder();
		
		if ( nicelyFormatted ) {
			buffer.Append( new string( ' ', indentLevel * 3 ) );
		}

		buffer.Append( "<" );
		buffer.Append( elementName );

		if ( attributes != null ) {
			// Values go inside single quotes, with XML special characters escaped.
			foreach( string key in attributes.Keys ) {
				var attribute = key;
				
				buffer.Append( " " );
				buffer.Append( attribute );
				buffer.Append( "='" );
				buffer.Append(SecurityElement.Escape(attributes[attribute].ToString()));
				buffer.Append( "'" );
			}
		}

		// Text made only of whitespace counts as no text, so such an element with no children is
		// written as a self-closing tag, e.g. <a/>.
		bool hasText	= ( text != null && !text.Trim().Equals( string.Empty ) );
		bool hasSubs	= ( subNodes != null && subNodes.Count > 0 );
		
		if ( hasText || hasSubs ) {
			
			buffer.Append( ">" );
			
			// With formatting, a line break follows the opening tag only when children come next;
			// an element with text keeps its text and closing tag on the same line.
			if ( !hasText && nicelyFormatted ) {
				buffer.Append( '\n' );
			}
			
			// Children are written grouped by element name, and all children come before the
			// node's own text.
			if ( hasSubs ) {
				foreach( string key in subNodes.Keys ) {	
					List< XMLNode > subList = subNodes[ key ];
				
					if ( subList != null ) {
						foreach( XMLNode node in subList ) {
							indentLevel++;
							buffer.Append( node.ToString( nicelyFormatted, ref indentLevel ) );
						}
					}
				}
			}
			
			if ( hasText ) {
				// check for special characters
				if ( needsCDATA( text ) ) {
					// For example, text "a<b", or any text with a line break, is written as
					// <![CDATA[a<b]]> instead of being escaped.
					buffer.Append( string.Format( "<![CDATA[{0}]]>", text ) );
				} else {
					buffer.Append( text );
				}
			} else {
				if ( nicelyFormatted ) {
					buffer.Append( new string(' ', indentLevel * 3) );
				}
			}
		
			buffer.Append( "</" );
			buffer.Append( elementName );
			buffer.Append( ">" );
		} else {
			buffer.Append( "/>" );
		}
		
		if ( nicelyFormatted ) {
			buffer.Append('\n');
		}
		
		indentLevel--;
		
		return buffer.ToString();
	}

	// Given a unicode string return wether CDATA qualifiers are needed to preserve the literal characters.
	//
	// Normal XML parsers will have a hard time with special characters like & and < so these sequences are marked as illegal.
	// Low ASCII and high ASCII values are also illegal in this context.
	// 
	// @param originalUnprotectedString	a string which may contain protected character sequences (like "&amp;")
	// 
	// @return wether the string contains any character which the XML parser may have trouble with
	private bool needsCDATA( string originalUnprotectedString ) {
		
		if ( originalUnprotectedString == null ) {
			return false;
		}
		
		for ( int i = 0; i < originalUnprotectedString.Length; ++i ) {
			
			char c = originalUnprotectedString[ i ];
			// Tab, newline and carriage return are all below space, so multi-line text always
			// takes the CDATA path.
			bool lowASCII = ( c < ' ' );	// (space) is the first clear character in ASCII
			bool highASCII = ( c > '~' ); 	//  ~ is the last clear character in ASCII
			
			bool specialCharacters = ( c == '<' || c == '&'  || c == '>');	
			
			if ( specialCharacters || highASCII || lowASCII ) {
				return true;
			}
		}
		
		return false;
	}
	
	
	/// <summary>
	/// Clears children depth-first, then empties the name map; this node's attributes and text are
	/// left as they are.
	/// </summary>
	public void Clear() {
		bool hasSubs	= ( subNodes != null && subNodes.Count > 0 );
		
		if ( hasSubs ) {
			foreach( string key in subNodes.Keys ) {	
				List< XMLNode > subList = subNodes[ key ];
				
				if ( subList != null ) {
					foreach( XMLNode node in subList ) {
						node.Clear();
					}
				}
				
				subList.Clear();	
			}
			subNodes.Clear();
		}
	}
	
	//-------------------------------------------------
	// Shorter and more concise parsers.
	//-------------------------------------------------
	
	public string GetString( string name ) {
		
		if ( attributes == null ) {
			return null;
		}
		
		string v;
		if ( attributes.TryGetValue( name, out v) ) {
			return v;
		}
		else {
			return null;
		}
	}
	
	public string GetString( string name, string defValue ) {
		var str = GetString( name );
		return str == null ? defValue : str;
	}
	
	public Nullable< int > GetInteger( string name ) {
		if ( attributes == null ) {
			return null;
		}
		
		string v;
		if ( attributes.TryGetValue( name, out v) ) {
			// Convert.ToInt32 throws on text that is not a whole number, so a present but
			// malformed value raises instead of returning null.
			return Convert.ToInt32( v );
		}
		else {
			return null;
		}
	}

    public Vector2 GetVector2()
    {
        // The Vector3 converts implicitly to a Vector2; any missing coordinate stays 0.
        Vector2 v = new Vector3();

        TryGetAttributeValue("x", out v.x);

        TryGetAttributeValue("y", out v.y);
        

        return v;
    }
    public Vector3 GetVector3()
    {
        Vector3 v = new Vector3();

        TryGetAttributeValue("x", out v.x);

        TryGetAttributeValue("y", out v.y);

        TryGetAttributeValue("z", out v.z);


        return v;
    }

    public Vector4 GetVector4()
    {
        Vector4 v = new Vector4();

        TryGetAttributeValue("x", out v.x);

        TryGetAttributeValue("y", out v.y);

        TryGetAttributeValue("z", out v.z);

        TryGetAttributeValue("w", out v.w);

        return v;
    }

    public bool TryGetAttributeValue<T>(string name, out T output) where T : IConvertible, new()
    {
        // A missing attribute leaves output as new T(), e.g. 0 for float, while a present value
        // that Convert.ChangeType cannot convert throws.
        output = new T();

        if (attributes == null)
        {
            return false;
        }

        string v;
        if (attributes.TryGetValue(name, out v))
        {
            output = (T)Convert.ChangeType( v, typeof(T));
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool TryGetEnumAttributeValue<T>(string name, out T output) where T : struct, IConvertible
    {
        output = default(T);

        if (attributes == null)
        {
            return false;
        }
        // This check comes after the null test, so with no attribute map a non-enum T returns
        // false instead of throwing.
        if( !typeof(T).IsEnum )
        {
            throw new ArgumentException("T must be an enumerated type");
        }

        string v;
        if (attributes.TryGetValue(name, out v))
        {
            // Enum.Parse throws when the text names no member of T.
            output = (T)Enum.Parse(typeof(T), v);
            return true;
        }
        else
        {
            return false;
        }
    }

	public int GetInteger( string name, int defValue ) {
		Nullable< int > integer = GetInteger( name );
		return integer == null ? defValue : integer.Value;
	}


	public bool GetBoolean( string name, bool defaultValue ) {
		
		if ( attributes == null ) {
			return defaultValue;
		}
		
		string v;
		if ( attributes.TryGetValue( name, out v) ) {
			v = v.ToLower();
			// Matching is case-insensitive on "y", "true" and "1"; any other present value, such
			// as "yes" or "no", gives false, and defaultValue applies only when the attribute is
			// absent.
			return ( v.Equals("y") || v.Equals("true") || v.Equals("1") );
		}
		else {
			return defaultValue;
		}
	}
	
	
	public double GetDouble( string name, double defValue ) {
		Nullable< double > doubleValue = GetDouble( name );
		return doubleValue == null ? defValue : doubleValue.Value;
	}
	
	/// <summary>
	/// Uses the invariant culture, so "1.5" reads the same on every machine. Unparsable text throws.
	/// </summary>
	public Nullable< double > GetDouble( string name ) {
		if ( attributes == null ) {
			return null;
		}
		
		string v;
		if ( attributes.TryGetValue( name, out v) ) {
			return Convert.ToDouble( v, CultureInfo.InvariantCulture );
		}
		else {
			return null;
		}
	}

	// AnimationCurve saved in XML tree as kf child nodes
	public void TryGetAnimationCurve(out AnimationCurve ac)
	{
		// The curve is always handed back, empty when there are no kf children.
		ac = new AnimationCurve();

		List<XMLNode> nodes = GetNodesOfType("kf");

		if (nodes == null)
			return;

		foreach( XMLNode n in nodes)
		{
			Keyframe kf;
			n.TryGetKeyframe(out kf);
			ac.AddKey(kf);
		}

	}

	// nodes of type: kf
	public void TryGetKeyframe(out Keyframe kf)
	{
		// Reads t, v, i and o as time, value, in-tangent and out-tangent; each missing one keeps
		// the Keyframe default.
		kf = new Keyframe();

		float f;

		if( TryGetAttributeValue<float>("t", out f) ) 
		{
			kf.time = f;
		}
		
		if( TryGetAttributeValue<float>("v", out f) )
		{
			kf.value = f;
		}

		if( TryGetAttributeValue<float>("i", out f) ) 
		{
			kf.inTangent = f;
		}
		
		if( TryGetAttributeValue<float>("o", out f) )
		{
			kf.outTangent = f;
		}
  

	}

}
