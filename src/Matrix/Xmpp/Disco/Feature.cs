using System;
using Matrix.Xml;


namespace Matrix.Xmpp.Disco
{
    /// <summary>
    /// Feature of a disco Info element.
    /// </summary>
    public partial class Feature : XmppXElement
    {
        public Feature() { }

        /// <summary>
        /// Var holds the feature name given here.
        /// </summary>
        public Feature(string var) : this()
        {
            Var = var;
        }

        /// <summary>
        /// Value specifying a service discovery feature of the item.
        /// </summary>
        public string Var
        {
            get { return GetAttribute(Uri.VAR); }
            set { SetAttribute(Uri.VAR, value); }
        }
    }
}
