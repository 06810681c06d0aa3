/*
 * Holds the Facebook-specific credentials a SASL processor reads during authentication.
 */
using Matrix.Xmpp.Sasl.Processor;
using System;
namespace Matrix.Xmpp.Sasl.Processor.Facebook{
	public class FacebookProperties : SaslProperties
	{
		private string apiKey;
		private string apiSecret;
		private string sessionKey;
		private string accessToken;
		public string ApiKey
		{
			get
			{
				return this.apiKey;
			}
			set
			{
				this.apiKey = value;
			}
		}
		public string ApiSecret
		{
			get
			{
				return this.apiSecret;
			}
			set
			{
				this.apiSecret = value;
			}
		}
		/// <summary>
		/// The Obsolete attribute makes any use of this property a compiler warning; AccessToken is
		/// the suggested replacement.
		/// </summary>
		[Obsolete("SessionKey has been deprecated. Please use AccessToken instead. http://developers.facebook.com/blog/post/555/")]
		public string SessionKey
		{
			get
			{
				return this.sessionKey;
			}
			set
			{
				this.sessionKey = value;
			}
		}
		public string AccessToken
		{
			get
			{
				return this.accessToken;
			}
			set
			{
				this.accessToken = value;
			}
		}
	}
}
