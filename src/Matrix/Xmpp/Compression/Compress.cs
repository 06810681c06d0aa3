/*
 * Compress element whose Method is stored as a child tag that holds the method's display name;
 * setting Unknown writes nothing and keeps any existing tag.
 */
using System;
using Matrix.Xml;

namespace Matrix.Xmpp.Compression
{

    public partial class Compress: XmppXElement
	{
        public Compress() { }

        public Compress(Methods method) : this()
        {
			Method = method;
        }


		public Methods Method
		{
			get { return this.GetTagEnumUsingNameAttrib<Methods>(Uri.METHOD); }
			set
			{
				if(value != Methods.Unknown)
					this.SetTag (Uri.METHOD, EnumNameConverter.GetDisplayName(value));
			}
		}
    }
}
