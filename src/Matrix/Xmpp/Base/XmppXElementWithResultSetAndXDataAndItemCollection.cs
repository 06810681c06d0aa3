using Matrix.Xml;

namespace Matrix.Xmpp.Base
{
    /// <summary>
    /// The base of query elements that hold a collection of T items.
    /// </summary>
    public class XmppXElementWithResultSetAndXDataAndItemCollection<T> : XmppXElement where T : XmppXElement
    {
    }
}
