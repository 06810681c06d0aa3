using System.Collections.Generic;
using Matrix.Xml;

namespace Matrix.Xmpp.Muc.Admin
{
    /// <summary>
    /// The admin query of a room: role and affiliation changes, and the lists of them.
    /// </summary>
    public class AdminQuery : XmppXElement
    {
        public void AddItem(Item item)
        {
            Add(item);
        }

        public void AddItems(Item[] items)
        {
            foreach (Item item in items)
                Add(item);
        }

        public IEnumerable<Item> GetItems()
        {
            return Elements<Item>();
        }
    }
}
