/*
 * Adds a typed XMPP layer to XElement. Child tags are looked up in the element's own namespace,
 * and string, number, boolean, enum and Jid values are read and written as tag text or attributes
 * with invariant-culture formatting. Typed children are found by CLR type, which works because
 * LoadXml builds trees through the Factory, so parsed elements are subclasses and not plain
 * XElements. StartTag and EndTag give the opening and closing text of an element separately.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Matrix.Util;

namespace Matrix.Xml
{
    /// <summary>
    /// The base of every XMPP element. Child tags and attributes without a namespace of their own
    /// live in the element's namespace.
    /// </summary>
    public class XmppXElement : XElement
    {
        /// <summary>
        /// Takes the namespace and local name the Factory registered for this type, or for the
        /// nearest registered base type.
        /// </summary>
        public XmppXElement() : base(XName.Get("x"))
        {
            // The base constructor needs some name, so "x" is only a placeholder until this line.
            // With no registration the name is the class name with no namespace.
            Name = Factory.GetRegisteredName(GetType()) ?? XName.Get(GetType().Name);
        }

        public XmppXElement(string localName) : base(XName.Get(localName))
        {
        }

        public XmppXElement(string ns, string localName) : base(XName.Get(localName, ns ?? string.Empty))
        {
        }

        #region << tags >>
        private XName TagName(string tagName)
        {
            // Tags in any other namespace are never found by the helpers built on this.
            return Name.Namespace + tagName;
        }

        private XElement Tag(string tagName)
        {
            return Element(TagName(tagName));
        }

        public string GetTag(string tagName)
        {
            XElement tag = Tag(tagName);
            // Null means the tag is missing; a present empty tag gives "".
            return tag == null ? null : tag.Value;
        }

        public int GetTagInt(string tagName)
        {
            int value;
            // A missing tag or text that does not parse leaves value at 0, so 0 is also what an
            // absent tag returns.
            int.TryParse(GetTag(tagName), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            return value;
        }

        public bool GetTagBool(string tagName)
        {
            string value = GetTag(tagName);
            // Only "1" or "true" in any case count as true; "0", "yes" and a missing tag are all
            // false.
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        public T GetTagEnum<T>(string tagName) where T : struct
        {
            return ParseEnum<T>(GetTag(tagName));
        }

        public T GetTagEnumUsingNameAttrib<T>(string tagName) where T : struct, IConvertible
        {
            string value = GetTag(tagName);
            // A missing tag gives the number -1 as T; the unboxing cast needs T's underlying type
            // to be int.
            return value == null ? (T)(object)(-1) : EnumParser.ParseByName<T>(value);
        }

        /// <summary>
        /// Reads a date tag written in the ISO 8601 form.
        /// </summary>
        public DateTime method_0(string tagName)
        {
            return Time.Iso8601Date(GetTag(tagName));
        }

        /// <summary>
        /// Writes a date tag in the ISO 8601 form.
        /// </summary>
        public void method_5(string tagName, DateTime value)
        {
            SetTag(tagName, Time.Iso8601Date(value));
        }

        /// <summary>
        /// Adds an empty tag when value is true and removes it otherwise.
        /// </summary>
        public void SetOrRemoveTag(string tagName, bool value)
        {
            if (value)
                SetTag(tagName);
            else
                RemoveTag(tagName);
        }

        public bool HasTag(string tagName)
        {
            return Tag(tagName) != null;
        }

        public void SetTag(string tagName)
        {
            SetTag(tagName, string.Empty);
        }

        public void SetTag(string tagName, int value)
        {
            SetTag(tagName, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetTag(string tagName, string value)
        {
            // SetElementValue removes the child when given null, so null is mapped to "" and the
            // tag stays, empty. An existing tag has its value replaced; otherwise a new one is
            // added.
            SetElementValue(TagName(tagName), value ?? string.Empty);
        }

        public void SetTag(string ns, string tagName, string value)
        {
            // A null ns puts the tag in the element's own namespace.
            SetElementValue(XName.Get(tagName, ns ?? Name.NamespaceName), value ?? string.Empty);
        }

        public void AddTag(string tagName, string value)
        {
            // Unlike SetTag, this always appends, so repeated calls give repeated tags.
            Add(new XmppXElement(Name.NamespaceName, tagName) { Value = value ?? string.Empty });
        }

        public void RemoveTag(string tagName)
        {
            // Only the first matching tag is removed.
            XElement tag = Tag(tagName);
            if (tag != null)
                tag.Remove();
        }
        #endregion

        #region << attributes >>
        public string GetAttribute(string name)
        {
            // A plain string name means the attribute with no namespace.
            XAttribute attribute = Attribute(name);
            return attribute == null ? null : attribute.Value;
        }

        public string GetAttribute(string ns, string name)
        {
            XAttribute attribute = Attribute(XName.Get(name, ns));
            return attribute == null ? null : attribute.Value;
        }

        public int GetAttributeInt(string name)
        {
            int value;
            // A missing or unparsable attribute gives 0, as with GetTagInt.
            int.TryParse(GetAttribute(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            return value;
        }

        public Jid GetAttributeJid(string name)
        {
            string value = GetAttribute(name);
            // Parsing prepares the parts, so an attribute holding a prohibited character throws
            // here.
            return value == null ? null : new Jid(value);
        }

        /// <summary>
        /// Parses the attribute by member name, ignoring case; a missing or unknown value gives
        /// the enum's zero value.
        /// </summary>
        public T GetAttributeEnum<T>(string name) where T : struct
        {
            return ParseEnum<T>(GetAttribute(name));
        }

        public bool HasAttribute(string name)
        {
            return Attribute(name) != null;
        }

        public void SetAttribute(string name, string value)
        {
            // A null value removes the attribute; the Jid overload below does the same for a null
            // Jid.
            SetAttributeValue(name, value);
        }

        public void SetAttribute(string name, int value)
        {
            SetAttributeValue(name, value.ToString(CultureInfo.InvariantCulture));
        }

        public void SetAttribute(string name, Jid value)
        {
            SetAttributeValue(name, value == null ? null : value.ToString());
        }

        public void RemoveAttribute(string name)
        {
            SetAttributeValue(name, null);
        }

        public void AddNamespaceDeclaration(string prefix, string ns)
        {
            // Writes an xmlns:prefix attribute, declaring that prefix on this element.
            SetAttributeValue(XNamespace.Xmlns + prefix, ns);
        }

        public void SetNamespacedAttribute(string ns, string name, string value)
        {
            SetAttributeValue(XName.Get(name, ns), value);
        }

        public string XmlLanguage
        {
            // Reads xml:lang from the reserved XML namespace.
            get { return GetAttribute(XNamespace.Xml.NamespaceName, "lang"); }
        }

        public string GetNamespaceName()
        {
            return Name.NamespaceName;
        }

        private static T ParseEnum<T>(string value) where T : struct
        {
            T result;
            // Enum.TryParse also accepts numeric text, so "7" yields 7 even when no member has
            // that value.
            return value != null && Enum.TryParse(value, true, out result) ? result : default(T);
        }
        #endregion

        #region << child elements >>
        public XElement FirstElement
        {
            get { return Elements().FirstOrDefault(); }
        }

        public XmppXElement FirstXmppXElement
        {
            // Children that are plain XElements are skipped.
            get { return Elements<XmppXElement>().FirstOrDefault(); }
        }

        public T Element<T>() where T : XmppXElement
        {
            return Elements<T>().FirstOrDefault();
        }

        public T Element<T>(bool deep) where T : XmppXElement
        {
            // With deep set, the whole subtree is searched in document order, not just the direct
            // children.
            return deep ? Descendants().OfType<T>().FirstOrDefault() : Element<T>();
        }

        public IEnumerable<T> Elements<T>() where T : XmppXElement
        {
            return Elements().OfType<T>();
        }

        /// <summary>
        /// Replaces the first child of type T with element, or adds element when there is none.
        /// A null element only removes the old child.
        /// </summary>
        public void Replace<T>(T element) where T : XmppXElement
        {
            // Every child of type T is removed, not only the first, so afterwards the new element
            // is the only one of that type.
            RemoveAll<T>();
            if (element != null)
                Add(element);
        }

        public void RemoveAll<T>() where T : XmppXElement
        {
            // ToList takes a snapshot first, since removing nodes while the lazy query walks the
            // children would cut the walk short.
            Elements<T>().ToList().ForEach(e => e.Remove());
        }
        #endregion

        #region << serialisation >>
        public string ToString(bool indent)
        {
            return ToString(indent ? SaveOptions.None : SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// The opening tag alone, with its namespace declarations and attributes.
        /// </summary>
        public string StartTag()
        {
            // The empty string content makes the copy serialise with separate start and end tags
            // instead of a self-closing one, so there is always a "</" to cut at. Children are
            // left out: for <message to="a"> with a body, the result is just <message to="a">.
            XElement copy = new XElement(Name, Attributes(), string.Empty);
            string xml = copy.ToString(SaveOptions.DisableFormatting);
            return xml.Substring(0, xml.LastIndexOf("</", StringComparison.Ordinal));
        }

        public string EndTag()
        {
            XElement copy = new XElement(Name, Attributes(), string.Empty);
            string xml = copy.ToString(SaveOptions.DisableFormatting);
            // Builds the same copy as StartTag and keeps the text from the last "</" on, for
            // example </message>.
            return xml.Substring(xml.LastIndexOf("</", StringComparison.Ordinal));
        }

        /// <summary>
        /// Drops the redundant namespace declarations that LINQ to XML writes on children.
        /// </summary>
        public static string NormalizeXml(string xml)
        {
            // The text goes through LoadXml, so it must be well-formed and have a root the Factory
            // builds as an XmppXElement.
            return LoadXml(xml).ToString(SaveOptions.DisableFormatting | SaveOptions.OmitDuplicateNamespaces);
        }

        public static XmppXElement LoadXml(string xml)
        {
            return LoadXml(xml, false);
        }

        /// <summary>
        /// Builds the typed element tree of xml through the Factory.
        /// </summary>
        public static XmppXElement LoadXml(string xml, bool skipText)
        {
            XDocument document = new XDocument();
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                Extensions.LoadDocumentNodes(document, reader, skipText);
            // The cast holds only when the Factory produced an XmppXElement root. Removing the
            // root detaches it from the temporary document, so the result has no parent or
            // document.
            XmppXElement root = (XmppXElement)document.Root;
            root.Remove();
            return root;
        }
        #endregion
    }
}
