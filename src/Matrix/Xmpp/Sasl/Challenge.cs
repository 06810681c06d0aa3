/*
 * SASL challenge element whose content is carried in its text value.
 */
using Matrix.Xmpp.Base;
namespace Matrix.Xmpp.Sasl{
	public partial class Challenge : Matrix.Xmpp.Base.Sasl
	{
		public Challenge() { }

		public Challenge(string content) : this()
		{
			this.Value = content;
		}
	}
}
