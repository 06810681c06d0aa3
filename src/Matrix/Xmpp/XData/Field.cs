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
        public Field() { }

        /// <summary>
        /// A field named var that holds one value.
        /// </summary>
        public Field(string var, string value) : this()
        {
            Var = var;
            Add(new Value(value));
        }

        public FieldType Type
        {
            get { return EnumParser.ParseByName<FieldType>(GetAttribute("type") ?? string.Empty); }
            set { SetAttribute("type", EnumNameConverter.GetDisplayName(value)); }
        }

        public void AddOption(Option option)
        {
            Add(option);
        }

        public IEnumerable<Option> GetOptions()
        {
            return Elements<Option>();
        }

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
