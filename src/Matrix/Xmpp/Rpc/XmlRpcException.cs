/*
 * Exception that carries a short numeric code along with its message; XmlRpcParser builds one from
 * a fault struct.
 */
using System;
namespace Matrix.Xmpp.Rpc{
	public class XmlRpcException : Exception
	{
		private short code;
		public XmlRpcException(short code, string msg) : base(msg)
		{
			this.Code = code;
		}
		public short Code
		{
			get
			{
				return this.code;
			}
			set
			{
				this.code = value;
			}
		}
	}
}
