/*
 * Event-style XML parsing callbacks for document bounds, elements with attribute dictionaries, and
 * text.
 */
using System.Collections.Generic;

namespace Xml
{
    public interface DocHandler {
        void startElement (string tag, Dictionary<string,string> h);
        void endElement (string tag);
        void startDocument ();
        void endDocument ();
        void text (string str);
    }
}
