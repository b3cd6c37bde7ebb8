using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Xml
{
	/// <summary>
	/// Reads XML with System.Xml and reports it to a DocHandler: startDocument, then for each
	/// element startElement (with its attributes) and endElement, text for each text or CDATA
	/// run, and endDocument. Several top-level elements are allowed; whitespace between elements
	/// and comments are skipped.
	/// </summary>
	public static class QDParser
	{
		public static void parse(DocHandler doc, TextReader reader)
		{
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.ConformanceLevel = ConformanceLevel.Fragment;
			settings.IgnoreWhitespace = true;
			settings.IgnoreComments = true;
			settings.IgnoreProcessingInstructions = true;
			settings.DtdProcessing = DtdProcessing.Ignore;

			doc.startDocument();
			using (XmlReader xml = XmlReader.Create(reader, settings))
			{
				while (xml.Read())
				{
					switch (xml.NodeType)
					{
					case XmlNodeType.Element:
						string name = xml.Name;
						bool empty = xml.IsEmptyElement;
						Dictionary<string, string> attributes = new Dictionary<string, string>();
						while (xml.MoveToNextAttribute())
						{
							attributes[xml.Name] = xml.Value;
						}
						doc.startElement(name, attributes);
						if (empty)
						{
							doc.endElement(name);
						}
						break;
					case XmlNodeType.EndElement:
						doc.endElement(xml.Name);
						break;
					case XmlNodeType.Text:
					case XmlNodeType.CDATA:
						doc.text(xml.Value);
						break;
					}
				}
			}
			doc.endDocument();
		}
	}
}
