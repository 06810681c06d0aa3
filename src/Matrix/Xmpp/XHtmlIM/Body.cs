using System;
using System.Xml.Linq;
using Matrix.Xml;

namespace Matrix.Xmpp.XHtmlIM
{
	/// <summary>
	/// Represents the body element of an XHtmlIM compatible message.
	/// 
	/// &lt;body xmlns=’http://www.w3.org/1999/xhtml’>
	///	  &lt;p style='font-size: small; font-family: Arial, Helvetica, sans-serif'>
	///		I am &lt;em style='background-color: rgb(255, 255, 0)'>emphasising &lt;strong>this point&lt;/strong>&lt;/em>.	    
	///	  &lt;/p>
	///	&lt;/body>
	///  
	/// </summary>
	public class Body : Matrix.Xml.XmppXElement
	{
		public String InnerXHtml
		{
			get
            {
                // The inner markup is the text between the first start tag and the last end tag of
                // the serialized element.
                string fullXml = this.ToString(false);
                string startTag = StartTag();
                string endTag = EndTag();

                int start = fullXml.IndexOf(startTag) + startTag.Length;
                // LastIndexOf pairs the outermost end tag with the start tag. Example: a
                // 40-character start tag followed by "<p>hi</p>" gives start 40 and end 49, so 9
                // characters are returned.
                int end = fullXml.LastIndexOf(endTag);

                return fullXml.Substring(start, end - start);
            }
			set
			{
                try
                {
                    // The value is wrapped in start and end tags so that a fragment with several
                    // top-level elements parses as a single element.
                    XmppXElement el = XmppXElement.LoadXml(StartTag() + value + EndTag());
                    // The new content, text and elements, replaces any existing content.
                    RemoveNodes();
                    foreach (var child in el.Nodes())
                    {
                        // LINQ to XML clones a child that still has a parent.
                        Add(child);
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
			}
		}
	}
}
