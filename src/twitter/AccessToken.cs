/*
 * Holds the OAuth token, secret, user id and screen name parsed from a form-encoded response.
 */
using System;

namespace ScomberWPF.twitter
{
    public class AccessToken
    {
        public String OAuthToken { get; private set; }
        public String OAuthTokenSecret { get; private set; }

        public String UserId { get; private set; }
        public String ScreenName { get; private set; }

        /// <summary>
        /// For example, "oauth_token=a&amp;user_id=1" sets OAuthToken "a" and UserId "1". Unknown
        /// keys are ignored, and a repeated key keeps its last value. Values are not URL-decoded
        /// and are cut at a second '='. A known key with no '=' throws IndexOutOfRangeException.
        /// </summary>
        public void SetParameter(String response)
        {
            foreach (String attr in response.Split('&'))
            {
                String[] duet = attr.Split('=');

                switch (duet[0]) {
                    case "oauth_token":
                        OAuthToken = duet[1];
                        break;

                    case "oauth_token_secret":
                        OAuthTokenSecret = duet[1];
                        break;

                    case "user_id":
                        UserId = duet[1];
                        break;

                    case "screen_name":
                        ScreenName = duet[1];
                        break;

                    default:
                        break;
                }
            }
        }
    }
}
