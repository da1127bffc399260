/*
 * Performs the two token requests of the OAuth PIN flow against the endpoints given to the
 * constructor. GetRequestToken signs a GET with no extra parameters and parses the reply into a
 * RequestToken. GetAccessToken takes that token and the user's PIN, sends the PIN as
 * oauth_verifier in the signature and in the query string, and parses the reply into an
 * AccessToken. Before it signs anything, GetAccessToken stores the request token and its secret in
 * the application settings.
 */
using System;
using System.Text;
using System.Net;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ScomberWPF.twitter {
    // http://dev.twitter.com/pages/auth
using System.Security.Cryptography;
using System.Web;

internal class OAuth {

    private readonly Uri RequestTokenURL;
    private readonly Uri AccessTokenURL;

    public OAuth(Uri request_token, Uri access_token) {
        RequestTokenURL = request_token;
        AccessTokenURL  = access_token;
    }

        public RequestToken GetRequestToken() {
            Signature sig = new Signature(new SortedDictionary<string, string>());

            // OAuthの署名
            WebClient webclient = new WebClient();
            // The Authorization header must be set before the download, because the request is
            // sent inside DownloadData.
            webclient.Headers["Authorization"] = sig.GetAuthString(Signature.AccessMethod.GET, RequestTokenURL);

            RequestToken request = new RequestToken();
            // The raw reply is decoded as ASCII and handed to SetParameter to fill in the token
            // fields.
            request.SetParameter(Encoding.ASCII.GetString(webclient.DownloadData(RequestTokenURL)));
            return request;
        }

        /// <summary>
        /// Returns null without any network call when the PIN is empty or the token is missing.
        /// </summary>
        public AccessToken GetAccessToken(RequestToken token, string pin) {
            if (string.IsNullOrEmpty(pin)) {
                return null;
            }

            if (token == null) {
                return null;
            }

            // These settings are overwritten even if the access request later fails.
            Properties.Settings.Default.AccessToken = token.OAuthToken;
            Properties.Settings.Default.AccessTokenSecret = token.OAuthTokenSecret;

            Signature sig = new Signature(new SortedDictionary<string, string>());
            sig.AddParameter("oauth_verifier", pin);


            // OAuthの署名
            WebClient webclient = new WebClient();
            webclient.Headers["Authorization"] = sig.GetAuthString(Signature.AccessMethod.GET, AccessTokenURL);

            NameValueCollection qs = new NameValueCollection();
            qs.Add(Parameter.oauth_verifier.ToString(), pin);
            webclient.QueryString = qs;
            AccessToken request = new AccessToken();

            try {
                request.SetParameter(Encoding.ASCII.GetString(webclient.DownloadData(AccessTokenURL)));
                return request;
            } catch (WebException ex) {
                // A 403 or 400 status is treated as a rejected PIN and gives null. Every other
                // failure, including non-protocol errors, propagates.
                if (ex.Status == WebExceptionStatus.ProtocolError) {
                    HttpStatusCode statuscode = ((HttpWebResponse)ex.Response).StatusCode;
                    if (statuscode == HttpStatusCode.Forbidden || statuscode == HttpStatusCode.BadRequest) {
                        return null;
                    }
                }
                throw ex;
            }
        }
}
}
