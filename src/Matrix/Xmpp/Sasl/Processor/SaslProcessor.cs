/*
 * Base for SASL mechanism implementations. It keeps the client connection, the properties and the
 * credentials that subclasses use in Init and Parse, and it offers UTF-8 Base64 helpers for
 * building and reading payloads.
 */
using Matrix.Xmpp.Client;
using System;
using System.Text;
namespace Matrix.Xmpp.Sasl.Processor{
	public abstract class SaslProcessor
	{
		private string server;
		private XmppClient xmppClient;
		private SaslProperties saslProperties;
		private string username;
		private string password;
		/// <summary>
		/// Subclasses start the exchange here, then handle each server Challenge in Parse.
		/// </summary>
		public abstract void Init(XmppClient con);
		public abstract void Parse(Challenge ch);
		internal XmppClient GetXmppClient()
		{
			return this.xmppClient;
		}
		internal void SetXmppClient(XmppClient client)
		{
			this.xmppClient = client;
		}
		internal SaslProperties GetSaslProperties()
		{
			return this.saslProperties;
		}
		internal void SetSaslProperties(SaslProperties properties)
		{
			this.saslProperties = properties;
		}
		public string Username
		{
			get
			{
				return this.username;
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
				return this.password;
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
				return this.server;
			}
			set
			{
				// Stored lowercased, so "Example.ORG" becomes "example.org"; a null value throws
				// here because ToLower is called on it.
				this.server = value.ToLower();
			}
		}
		/// <summary>
		/// Encodes text as UTF-8 and then Base64; for example "ab" gives bytes 0x61 0x62 and then
		/// "YWI=".
		/// </summary>
		public static string ToB64String(string sin)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(sin);
			return Convert.ToBase64String(bytes, 0, bytes.Length);
		}
		/// <summary>
		/// Reverses ToB64String; input that is not valid Base64 throws FormatException.
		/// </summary>
		public string FromB64String(string sin)
		{
			byte[] bytes = Convert.FromBase64String(sin);
			return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
		}
	}
}
