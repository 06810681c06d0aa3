using Matrix.Xml;

namespace Matrix.Xmpp.Privacy
{
    /// <summary>
    /// A named privacy list; its items are its rules.
    /// </summary>
    public class List : XmppXElement
    {
        public List() { }

        public List(string name) : this()
        {
            Name = name;
        }

        public new string Name
        {
            get { return GetAttribute("name"); }
            set { SetAttribute("name", value); }
        }

        public void AddItems(Item[] items)
        {
            Add(items);
        }
    }
}
