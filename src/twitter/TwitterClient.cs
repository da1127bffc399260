using System;
using System.Collections.Generic;

using ScomberWPF.twitter;
using ScomberWPF.Prelude;

namespace ScomberWPF.twitter
{
    /// <summary>
    /// Wraps an OAuthClient built from the consumer and access keys stored in user settings.
    /// </summary>
    internal class TwitterClient
    {
        /// <summary>
        /// The names are used through ToString() as request parameter keys, so renaming a member
        /// changes what is sent on the wire.
        /// </summary>
        private enum Parameter
        {
            #region パラメーター
            /// <summary>
            /// the consumer key provided for the application
            /// consumer_key is provided by Twitter
            /// </summary>
            oauth_consumer_key,

            /// <summary>
            /// random string you generate
            /// 32 bytes of random text, where each byte corresponds to an UTF-8 code point between 0x 20 and 0x7e. 
            /// Before comparing to previous requests, the code points must be normalized to lower case.
            /// </summary>
            oauth_nonce,

            /// <summary>
            /// the signature generated as described in the Signing Requests section
            /// oauth_signature is generated when you sign a request with your consumer secret.
            /// </summary>
            oauth_signature,

            /// <summary>
            /// the name of the algorithm used to generate the signature
            /// HMAC-SHA1, RSA-SHA1 and PLAINTEXT are defined, and implementations may define others
            /// </summary>
            oauth_signature_method,

            /// <summary>
            /// the Unix time of your request in seconds since January 1, 1970 UTC
            /// oauth_timestamp lets Twitter confirm that your request occurred within five minutes of 
            /// the time the request was first received and that the same request isn't being resent.
            /// </summary>
            oauth_timestamp,

            /// <summary>
            /// the user's access token
            /// The request URI always contains an oauth_token parameter.
            /// It stays the same for all API calls, but it cannot be generated directly by the application. 
            /// Instead, you get it out of band via an HTTP request denoted as GET oauth/request_token(See (Twitter) Obtaining a request token).
            /// </summary>
            oauth_token,

            /// <summary>
            /// the verifier code, for more details see OAuth Core 1.0 /section-6.2.3
            /// It is only used in the HTTP GET request and is always part of the query invoked by Twitter after the user has been properly authenticated. 
            /// It does not need to be specified for the initial POST to obtain a request token, but may be changed before the signing the request.
            /// See (Twitter) Sending the user to twitter.com.
            /// </summary>
            oauth_verifier,

            /// <summary>
            /// the OAuth version the consumer implements as a scalable transport mechanism to send API regards
            /// The request URI always contains an oauth_token parameter and the value is defined as "1.0".
            /// </summary>
            oauth_version,
            #endregion
        }

        private const String HomeTimelineURL = "https://api.twitter.com/1/statuses/home_timeline.xml";

        private OAuthClient oauth;

        public TwitterClient()
        {
            Token t = new Token();
            t.ConsumerKey = ScomberWPF.Properties.Settings.Default.ConsumerKey;
            t.ConsumerSecret = ScomberWPF.Properties.Settings.Default.ConsumerSecret;
            t.AccessToken = ScomberWPF.Properties.Settings.Default.AccessToken;
            t.AccessTokenSecret = ScomberWPF.Properties.Settings.Default.AccessTokenSecret;

            // The token is read once at construction; keys saved later are picked up only by a new
            // TwitterClient.
            oauth = new OAuthClient(t);

            // Every OAuth parameter is registered with the place it belongs: most are signed, the
            // verifier goes in the query string, and the signature itself is left out of signing.
            oauth.ParameterFilter.Add(Parameter.oauth_consumer_key.ToString(),    OAuthClient.ParameterType.Signature);
            oauth.ParameterFilter.Add(Parameter.oauth_nonce.ToString(),           OAuthClient.ParameterType.Signature);
            // The signature cannot be part of the string it is computed from, so it is marked
            // None.
            oauth.ParameterFilter.Add(Parameter.oauth_signature.ToString(),       OAuthClient.ParameterType.None);
            oauth.ParameterFilter.Add(Parameter.oauth_signature_method.ToString(), OAuthClient.ParameterType.Signature);
            oauth.ParameterFilter.Add(Parameter.oauth_timestamp.ToString(),       OAuthClient.ParameterType.Signature);
            oauth.ParameterFilter.Add(Parameter.oauth_token.ToString(),           OAuthClient.ParameterType.Signature);
            oauth.ParameterFilter.Add(Parameter.oauth_verifier.ToString(),        OAuthClient.ParameterType.QueryString);
            oauth.ParameterFilter.Add(Parameter.oauth_version.ToString(),         OAuthClient.ParameterType.Signature);
        }

        /// <summary>
        /// ホームタイムラインを取得
        /// </summary>
        public String GetHomeTimeLine()
        {
            // An empty sorted dictionary means no extra query parameters are sent, and the default
            // page of the timeline is fetched.
            return oauth.DownloadData(HomeTimelineURL, new SortedDictionary<String, String>());
        }
    }
}
