/*
 * Dialback verify element with id, type and key text, plus a helper that derives a dialback key
 * from a secret, the two server names and the stream id.
 */
using System;
using Matrix.Xml;
using Matrix.Xmpp.Client;
using Matrix.Util;
using Matrix.Xmpp.Base;

namespace Matrix.Xmpp.Dialback
{
    public class Verify : XmppXElementWithAddress
    {      
        public static string GenerateDialbackKey(string secret, string receivingServer, string originatingServer, string streamId)
        {
            // Generate the Dialback Secret
            string secr = Hash.Sha256HashHex(secret);

            // now generate the Dialback Key
            string msg = receivingServer + " " + originatingServer + " " + streamId;

            // The hex SHA-256 of the secret is the HMAC key, and the space-joined values form the
            // message; for example, "rs", "os" and "42" give "rs os 42".
            return Hash.HMACSHA256HashHex(secr, msg);
        }

        public string Id
        {
            get { return GetAttribute(Uri.ID); }
            set { SetAttribute(Uri.ID, value); }
        }

        
        public string DialbackKey
        {
            get 
            {
                return Value; 
            }
            set { Value = value; }
        }

        public VerifyType Type
        {
            get { return this.GetAttributeEnum<VerifyType>(Uri.TYPE); }
            set 
            {
                // None removes the type attribute; any other value is written as its lowercased
                // enum name.
                if (value == VerifyType.None)
                    RemoveAttribute(Uri.TYPE);
                else
                    SetAttribute(Uri.TYPE, value.ToString().ToLower());
            }
        }
    }
}
