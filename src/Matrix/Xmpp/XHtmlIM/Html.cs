/*
 * Wraps one Body child, read via Element and swapped via Replace.
 */
namespace Matrix.Xmpp.XHtmlIM
{
	public class Html : Matrix.Xml.XmppXElement
	{
		public Body Body
		{
			get
			{
				return Element<Body>();
			}
			set
			{
				Replace<Body>(value);
			}
		}
	}
}
