//-------------------------------------------------------------------------
// DocHandler callbacks connected to Classe creation XML Hierarchy pasing
// We will build a XML node hiearachy.  
//-------------------------------------------------------------------------

using System.IO;
using System.Collections;
using System.Collections.Generic;

namespace Xml {
	// XML doc Handler
	public class XMLNodeHandler : DocHandler {

		internal XMLNode root = new XMLNode();
		/// <summary>
		/// parentNode is held outside the stack; the stack holds only the ancestors above it.
		/// </summary>
		internal XMLNode currentNode;  // track the current Element node we are doing things with
		internal XMLNode parentNode;
	
		internal Stack< XMLNode > stack;

		internal int level; // track the current level of the xml tree
		internal int lastLevel;
		
		public XMLNodeHandler( ) {
		}
		
		//--------------------------------------------------------------------
		// DocHandler Callbacks
		//--------------------------------------------------------------------
		public void startDocument() {
			stack = new Stack< XMLNode>();
		}
	
		public void endDocument() {
			stack = null;
		}
		
		/// <summary>
		/// The node keeps the dictionary instance it is given as its attributes.
		/// </summary>
		public void startElement( string elem, Dictionary< string, string > h ) {
			level++;
			
			if ( parentNode != null ) {
				stack.Push( parentNode );
			}

			parentNode = currentNode;
			currentNode = new XMLNode();

			currentNode.ElementName = elem;

			// Each level-1 element replaces root, so with several top-level elements only the last
			// is returned.
			if ( level == 1 ) {
				root = currentNode;
			} else if (parentNode != null && currentNode != null) {
				parentNode.AddNode( currentNode );
			}
			
			currentNode.Attributes = h;
		}
	
		/// <summary>
		/// The name is not checked, so this relies on the parser's nesting.
		/// </summary>
		public void endElement( string elem ) {
			currentNode = parentNode;
			if (stack.Count > 0) {
				parentNode = stack.Pop();
			} else {
				parentNode = null;
			}
			level--;
		}

		/// <summary>
		/// Each call replaces earlier text. Text after a child closes goes to the parent.
		/// </summary>
		public void text( string text ) {
			if ( currentNode != null ) {
				currentNode.Text = text;
			}
	    }
		
		//--------------------------------------------------------------------
		// Static on demand convert functions
		//--------------------------------------------------------------------
		public static XMLNode convert( TextReader reader )	{
			
			XMLNodeHandler handler = new XMLNodeHandler();
			QDParser.parse( handler, reader );
		
			// If no element was parsed this is the default node named "NONE".
			XMLNode root = handler.root;
			
			return root;
		}
		
		public static XMLNode convert( string xml ) {
	
			XMLNodeHandler handler = new XMLNodeHandler();
			QDParser.parse( handler, new StringReader( xml ) );
		
			XMLNode root = handler.root;
			
			return root;
		}


	} // XMLnodeHandler doc handler
	
} // namespace end Xml
