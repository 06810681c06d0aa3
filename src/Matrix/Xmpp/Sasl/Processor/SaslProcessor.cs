using Matrix.Xmpp.Client;
using System;
using System.Text;
namespace Matrix.Xmpp.Sasl.Processor{
	/// <summary>
	/// Base class for one login mechanism. Init starts the exchange and Parse handles each
	/// challenge. Client and properties are attached only through the internal setters.
	/// </summary>
	public abstract class SaslProcessor
	{
		private string server;
		private XmppClient xmppClient;
		private SaslProperties saslProperties;
		private string username;
		private string password;
		public abstract void Init(XmppClient con);
		public abstract void Parse(Challenge ch);
		internal XmppClient GetXmppClient()
		{
			XmppClient result = this.xmppClient;
			return result;
		}
		internal void SetXmppClient(XmppClient client)
		{
			this.xmppClient = client;
		}
		internal SaslProperties GetSaslProperties()
		{
			SaslProperties result = this.saslProperties;
			return result;
		}
		internal void SetSaslProperties(SaslProperties properties)
		{
			this.saslProperties = properties;
		}
		public string Username
		{
			get
			{
				string result = this.username;
				return result;
			}
			set
			{
				this.username = value;
			}
		}
		public string Password
		{
			get
			{
				string result = this.password;
				return result;
			}
			set
			{
				this.password = value;
			}
		}
		public string Server
		{
			get
			{
				string result = this.server;
				return result;
			}
			set
			{
				// The value is lower-cased with the current culture, and a null value throws
				// NullReferenceException.
				this.server = value.ToLower();
			}
		}
		/// <summary>
		/// Encodes UTF-8 bytes as Base64, so "ab" becomes "YWI=".
		/// </summary>
		public static string ToB64String(string sin)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(sin);
			string result = Convert.ToBase64String(bytes, 0, bytes.Length);
			return result;
		}
		/// <summary>
		/// This reverses ToB64String and throws FormatException on input that is not valid Base64.
		/// </summary>
		public string FromB64String(string sin)
		{
			byte[] bytes = Convert.FromBase64String(sin);
			string result = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
			return result;
		}
	}
}
