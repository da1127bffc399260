/*
 * Holds the OAuth request-token values and fills them from a response body made of key=value pairs
 * joined by '&'.
 */
using System;
using System.Security.Cryptography;

namespace ScomberWPF.twitter
{
	class RequestToken
	{
		public string OAuthToken { get; set; }
		public string OAuthTokenSecret { get; set; }
		public bool OAuthCallbackConfirmed { get; set; }

		public void SetParameter(string response)
		{
			foreach (var key_value in response.Split('&'))
			{
				// Unknown keys are ignored. A pair without '=' makes s[1] throw, and a
				// confirmation value other than true or false makes bool.Parse throw.
				var s = key_value.Split('=');
				switch (s[0])
				{
					case "oauth_token":
						OAuthToken = s[1];
						break;
					case "oauth_token_secret":
						OAuthTokenSecret = s[1];
						break;
					case "oauth_callback_confirmed":
						OAuthCallbackConfirmed = bool.Parse(s[1]);
						break;
				}
			}
		}
	}
}
