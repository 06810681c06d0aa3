/*
 * Holds an access token for OAuth-style SASL authentication.
 */
namespace Matrix.Xmpp.Sasl.Processor{
	public class OAuthProperties : SaslProperties
	{
		private string accessToken;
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
