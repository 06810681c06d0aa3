using System;

using Matrix.Xml;

namespace Matrix.Xmpp.Base
{
	/// <summary>
	/// This is the base class for all SASL stanzas.
	/// </summary>
	public abstract class Sasl : XmppXElement
	{
        /// <summary>
        /// Gets or sets the SASL bytes message as sent over the wire.
        /// </summary>
        /// <value>The SASL bytes message as sent over the wire.</value>
        public byte[] Bytes
        {
            get
            {
                // Empty text means no payload (null), while "=" marks a present but zero-length
                // payload. Text that is not valid Base64 throws FormatException.
                if(Value == string.Empty)
                    return null;

                if(Value == "=")
                    return new byte[0];

                return Convert.FromBase64String(Value);
            }
            set
            {
                // Null clears the text, keeping the empty-text meaning of "no payload".
                if (value == null)
                {
                    if(Value.Length > 0)
                        Value = string.Empty;
                        
                    return;
                }
                
                // A zero-length array is written as "=", not as empty text, so it reads back as an
                // empty array rather than null.
                if (value.Length == 0)
                {
                    Value = "=";
                    return;
                }

                Value = Convert.ToBase64String(value);
            }
        }
	}
}
