/*
 * Appends one RosterExchangeItem child per AddRosterExchangeItem call; declares nothing else.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.RosterItemExchange
{
    public class Exchange : XmppXElement
    {
        public void AddRosterExchangeItem(RosterExchangeItem item)
        {
            Add(item);
        }
    }
}
