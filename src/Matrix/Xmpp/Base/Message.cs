/*
 * Reads and writes a message's type attribute, body and subject, storing Normal as the absence of
 * the type attribute.
 */
namespace Matrix.Xmpp.Base
{
    public abstract class Message : Stanza
    {
        /// <summary>
        /// A message without a type attribute is Normal.
        /// </summary>
        public MessageType Type
        {
            get
            {
                string type = GetAttribute("type");
                return type == null ? MessageType.Normal : EnumParser.ParseByName<MessageType>(type);
            }
            set
            {
                // Removing the attribute, rather than writing a value, keeps the stored form in
                // step with the getter's default.
                if (value == MessageType.Normal)
                    RemoveAttribute("type");
                else
                    SetAttribute("type", EnumNameConverter.GetDisplayName(value));
            }
        }

        public string Body
        {
            get { return GetTag("body"); }
            // A null body still leaves an empty body tag.
            set { SetTag("body", value); }
        }

        public string Subject
        {
            get { return GetTag("subject"); }
            set { SetTag("subject", value); }
        }
    }
}
