/*
 * Fills an existing XDocument from an XmlReader, building each node by hand rather than through
 * XDocument.Load. Both LoadXml overloads lead to LoadDocumentNodes, which asks ReadTopLevelNode
 * for one complete top-level node at a time and appends it. ReadTopLevelNode tracks the open
 * element in a local and climbs through Parent on end tags, so deep nesting needs no recursion.
 * Entity references are resolved in place, while XML declarations and end-entity markers are
 * dropped.
 */
namespace Matrix.Xml
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;

    public static class Extensions
    {
        public static void LoadXml(this XDocument document, string xml)
        {
            document.LoadXml(XmlReader.Create(new StringReader(xml)));
        }
        public static void LoadXml(this XDocument document, XmlReader reader) => LoadDocument(document, reader);

        internal static void LoadDocument(XDocument document, XmlReader reader)
        {
            LoadDocumentNodes(document, reader, false);
        }

        internal static void LoadDocumentNodes(XDocument document, XmlReader reader, bool skipText)
        {
	        if (null == reader)
	        {
                throw new ArgumentNullException();
	        }

	        // A fresh reader is not yet on a node, so it is advanced once; an empty input loads
	        // nothing.
	        if (reader.ReadState != ReadState.Interactive && !reader.Read())
	        {
		        return;
	        }
	        while (true)
            {
	            // A null result means the input ended or an end tag appeared with no open element.
	            XNode node = ReadTopLevelNode(reader, skipText);
	            if (node == null)
	            {
		            break;
	            }
	            document.Add(node);
	            // The reader still sits on the last node it consumed, so it must move past it
	            // before the next top-level read.
	            if (!reader.Read())
	            {
		            return;
	            }
            }
        }

	    private static XNode ReadTopLevelNode(XmlReader reader, bool skipText)
	    {
		XNode result = null;
		XElement parent = null;
		do
		{
			bool isEmptyElement;
			switch (reader.NodeType)
			{
			default:
				throw new InvalidOperationException();
			case XmlNodeType.Element:
				isEmptyElement = reader.IsEmptyElement;
				XElement element = Factory.GetElement(string.Empty, reader.LocalName, reader.NamespaceURI);
				if (reader.MoveToFirstAttribute())
				{
					do
					{
						// Unprefixed attributes, including a default xmlns, go in no namespace;
						// prefixed ones keep the reader's namespace URI.
						element.SetAttributeValue(XName.Get(reader.LocalName, (reader.Prefix.Length == 0) ? string.Empty : reader.NamespaceURI), reader.Value);
					}
					while (reader.MoveToNextAttribute());
					reader.MoveToElement();
				}
				if (!isEmptyElement)
				{
					if (parent != null)
					{
						parent.Add(element);
					}
					parent = element;
					continue;
				}
				result = element;
				break;
			case XmlNodeType.EndElement:
				if (parent == null)
				{
					return null;
				}
				// An element written with separate start and end tags but no content gets empty
				// text, so it keeps that form and is not written as self-closing.
				if (parent.IsEmpty)
				{
					parent.Add(string.Empty);
				}
				if (parent.Parent == null)
				{
					return parent;
				}
				parent = parent.Parent;
				continue;
			case XmlNodeType.Text:
			case XmlNodeType.Whitespace:
			case XmlNodeType.SignificantWhitespace:
				// With skipText set, only whitespace nodes are dropped; real text is still kept.
				if (reader.NodeType != XmlNodeType.Text && skipText)
				{
					continue;
				}
				result = new XText(reader.Value);
				break;
			case XmlNodeType.CDATA:
				result = new XCData(reader.Value);
				break;
			case XmlNodeType.Comment:
				result = new XComment(reader.Value);
				break;
			case XmlNodeType.ProcessingInstruction:
				result = new XProcessingInstruction(reader.Name, reader.Value);
				break;
			case XmlNodeType.DocumentType:
				result = new XDocumentType(reader.LocalName, reader.GetAttribute(StringTable.GetString(674361525)), reader.GetAttribute(StringTable.GetString(674361504)), reader.Value);
				break;
			case XmlNodeType.EntityReference:
				reader.ResolveEntity();
				continue;
			case XmlNodeType.Attribute:
			case XmlNodeType.Entity:
			case XmlNodeType.Document:
			case XmlNodeType.DocumentFragment:
			case XmlNodeType.Notation:
				throw new InvalidOperationException();
			case XmlNodeType.EndEntity:
			case XmlNodeType.XmlDeclaration:
				continue;
			}
			if (parent == null)
			{
				return result;
			}
			parent.Add(result);
		}
		while (reader.Read());
		return null;
	}
    }
}
