/*
 * Wraps one child element under a name attribute, keeping the wrapped element as this element's
 * first child.
 */
using Matrix.Xml;

internal sealed partial class NamedXmlElement : XmppXElement
{
    public NamedXmlElement() { }

    public NamedXmlElement(XmppXElement element)
        : this()
    {
        this.SetFirstElement(element);
    }

    public string GetName()
    {
        return this.GetAttribute(StringLookup.smethod_1(674357237));
    }

    public void SetName(string value)
    {
        this.SetAttribute(StringLookup.smethod_1(674357237), value);
    }

    public XmppXElement GetFirstElement()
    {
        return this.FirstElement as XmppXElement;
    }

    public void SetFirstElement(XmppXElement element)
    {
        // An empty element gets the child added; otherwise Replace swaps the new child in, so at
        // most one is added here.
        if (this.FirstElement == null)
            this.Add(element);
        else
            Replace(element);
    }
}
