/*
 * A holder for the consumer, OAuth and access key pairs, with settable properties and no logic.
 */
using System.Security.Cryptography;

namespace ScomberWPF.twitter
{
	class Token
	{
		public string ConsumerKey { get; set; }
		public string ConsumerSecret { get; set; }
		public string OAuthToken { get; set; }
		public string OAuthTokenSecret { get; set; }
		public string AccessToken { get; set; }
		public string AccessTokenSecret { get; set; }
	}
}
