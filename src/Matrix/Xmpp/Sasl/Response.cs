/*
 * SASL response element whose content is carried in its text value.
 */
using Matrix.Xmpp.Base;
namespace Matrix.Xmpp.Sasl{
	public partial class Response : Matrix.Xmpp.Base.Sasl
	{
		public Response() { }

		public Response(string content) : this()
		{
			this.Value = content;
		}
	}
}
