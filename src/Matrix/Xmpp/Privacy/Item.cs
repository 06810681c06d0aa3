using Matrix.Xml;

namespace Matrix.Xmpp.Privacy
{
    /// <summary>
    /// One rule of a privacy list: what it matches (Type and Val; no Type matches everyone),
    /// whether it allows or denies, the stanza kinds it covers, and its place in the list.
    /// </summary>
    public class Item : XmppXElement
    {
        private static readonly string[] Kinds = { "message", "iq", "presence-in", "presence-out" };

        public Type Type
        {
            get { return GetAttributeEnum<Type>("type"); }
            set { SetAttribute("type", value.ToString().ToLower()); }
        }

        public string Val
        {
            get { return GetAttribute("value"); }
            set { SetAttribute("value", value); }
        }

        public Action Action
        {
            get { return GetAttributeEnum<Action>("action"); }
            set { SetAttribute("action", value.ToString().ToLower()); }
        }

        public int Order
        {
            get { return GetAttributeInt("order"); }
            set { SetAttribute("order", value); }
        }

        /// <summary>The stanza kinds the rule covers, one child element each; All when none.</summary>
        public Stanza Stanza
        {
            get
            {
                Stanza stanza = Stanza.All;
                for (int i = 0; i < Kinds.Length; i++)
                    if (HasTag(Kinds[i]))
                        stanza |= (Stanza)(1 << i);
                return stanza;
            }
            set
            {
                for (int i = 0; i < Kinds.Length; i++)
                {
                    RemoveTag(Kinds[i]);
                    if ((value & (Stanza)(1 << i)) != 0)
                        SetTag(Kinds[i]);
                }
            }
        }
    }
}
