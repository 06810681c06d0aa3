/*
 * Holds a software version reply as an XML element whose name, version and operating system are
 * each the text of their own child tag, read and written through GetTag and SetTag.
 */
using Matrix.Xml;

namespace Matrix.Xmpp.Version
{
    public class Version : XmppXElement
    {  
        public string Name
        {
            get { return GetTag(StringLookup.ResolveString(674333412)); }
            set { SetTag(StringLookup.ResolveString(674333412), value); }
        }
   
        public string Ver
        {
            get { return GetTag(StringLookup.ResolveString(674358910)); }
            set { SetTag(StringLookup.ResolveString(674358910), value); }
        }

        public string Os
        {
            get { return GetTag(StringLookup.ResolveString(674340151)); }
            set { SetTag(StringLookup.ResolveString(674340151), value); }
        }
    }
}
