using System.Linq;
using Matrix.Xml;

namespace Matrix.Xmpp.Disco
{
    /// <summary>
    /// A disco#items query: the items of an entity, or of one of its nodes.
    /// </summary>
    public class Items : XmppXElement
    {
        public string Node
        {
            get { return GetAttribute(Uri.NODE); }
            set { SetAttribute(Uri.NODE, value); }
        }

        public void AddItem(Item item)
        {
            Add(item);
        }

        public Item[] GetItems()
        {
            return Elements<Item>().ToArray();
        }
    }
}
