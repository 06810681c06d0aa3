using Matrix.Xml;

namespace Matrix.Xmpp.Privacy
{
    /// <summary>
    /// The privacy query (XEP-0016): the lists, and the active and default list.
    /// </summary>
    public class Privacy : XmppXElement
    {
        public void AddList(List list)
        {
            Add(list);
        }

        public Active Active
        {
            get { return Element<Active>(); }
            set { Replace<Active>(value); }
        }

        public Default Default
        {
            get { return Element<Default>(); }
            set { Replace<Default>(value); }
        }
    }
}
