using System.Collections.Generic;
using System.Linq;
using Matrix.Xml;

namespace Matrix.Xmpp.XData
{
    /// <summary>
    /// A field of a data form, named by its var attribute, holding value children.
    /// </summary>
    public class Field : XmppXElement
    {
        public string Var
        {
            get { return GetAttribute("var"); }
            set { SetAttribute("var", value); }
        }

        /// <summary>
        /// The text of the first value, or null when the field has none.
        /// </summary>
        public string GetValue()
        {
            Value value = Element<Value>();
            return value == null ? null : value.Value;
        }

        public IEnumerable<string> GetValues()
        {
            return Elements<Value>().Select(v => v.Value);
        }
    }
}
