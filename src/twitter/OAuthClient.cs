/*
 * Sends OAuth 1.0 HMAC-SHA1 signed GET requests using a token's consumer and access credentials.
 * The constructor fixes the shared parameters: consumer key, signature method, version and, when
 * the access token is non-empty, oauth_token. DownloadData merges these into the caller's
 * per-request parameters, adds a nonce and timestamp, and passes everything to GetAuthString,
 * which builds the signature base and the Authorization header. ParameterFilter must hold an entry
 * for every parameter key, because GetAuthString indexes it directly and an absent key throws
 * KeyNotFoundException.
 */
using System;
using System.Text;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Web;

namespace ScomberWPF.twitter {

internal class OAuthClient {

    private WebClient webclient;
    private Token token;

    /// <summary>
    /// Kept sorted by key, and both the signature base and the header list parameters in that
    /// sorted order.
    /// </summary>
    private SortedDictionary<string, string> parameterBase;

    public enum ParameterType {
        None,
        Signature,
        QueryString,
        UploadValues
    }
    /// <summary>
    /// A key mapped to None is left out of the signature base; any other value includes it.
    /// </summary>
    public Dictionary<string, ParameterType> ParameterFilter { get; private set; }

    private enum AccessMethod {
        GET, 
        POST, 
        DELETE
    }

    public OAuthClient(Token t) {
        webclient = new WebClient();
        token = t;

        ParameterFilter = new Dictionary<string, ParameterType>();

        // union parameterBase
        parameterBase = new SortedDictionary<string, string>();
        parameterBase.Add("oauth_consumer_key", token.ConsumerKey);
        parameterBase.Add("oauth_signature_method", "HMAC-SHA1");
        parameterBase.Add("oauth_version", "1.0");
        if(t.AccessToken != "") 
            parameterBase.Add("oauth_token", t.AccessToken);
    }

    public void GetRequestToken() {
    }
    public void GetAccessToken() { }

    private string ParameterEncoding(string str) {
        // RFC 3986 percent-encoding, as OAuth signs: "a b!" gives "a%20b%21".
        var s = Uri.EscapeDataString(str);
        // Uppercases the two hex digits after each percent sign, so an escape always comes out as
        // %2F and never %2f.
        return Regex.Replace(s, "(?<=%)[0-9a-f][0-9a-f]", x => x.Value.ToUpper());
    }

    private string GetAuthString(AccessMethod method, string url, SortedDictionary<string, string> parameter) {
        StringBuilder signature_base = new StringBuilder();

        // Appends each included parameter as key=encoded-value& in sorted order. The trailing
        // ampersand is trimmed later.
        foreach(var item in parameter) {
            ParameterType t = ParameterFilter[item.Key];
            if(t != ParameterType.None)
                signature_base.AppendFormat("{0}={1}&", item.Key, ParameterEncoding(item.Value));
        }
        // Sign
        var hmacsha1 = new HMACSHA1(
                        Encoding.ASCII.GetBytes(
                        string.Format("{0}&{1}",
                            ParameterEncoding(token.ConsumerSecret),
                            ParameterEncoding(token.AccessTokenSecret))));
        
        // Signs method&encoded-url&encoded-base and adds the result to the caller's dictionary.
        // Calling this twice with the same dictionary throws, because Add rejects the duplicate
        // oauth_signature key.
        parameter.Add("oauth_signature", 
                        Convert.ToBase64String(
                        hmacsha1.ComputeHash(
                        Encoding.ASCII.GetBytes(
                        string.Format("{0}&{1}&{2}", method, ParameterEncoding(url), 
                            ParameterEncoding(signature_base.ToString().TrimEnd('&')))))));

        // Create Header Authentication
        StringBuilder sb = new StringBuilder("OAuth ");
        // Every parameter goes into the header, whatever its filter value, including the new
        // oauth_signature.
        foreach(var item in parameter) {
            sb.AppendFormat("{0}=\"{1}\",", item.Key, ParameterEncoding(item.Value));
        }
        return sb.ToString().TrimEnd(',');
    }


    /// <summary>
    /// OAuth認証済み、認証情報付加したWeb要求を送る。parameter(毎回異なる部分)
    /// </summary>
    public string DownloadData(string address, SortedDictionary<string, string> parameter) {

        // Add throws ArgumentException if the caller already supplied one of the shared oauth_
        // keys.
        foreach(var item in parameterBase) parameter.Add(item.Key, item.Value);  // Union

        parameter.Add("oauth_nonce", Guid.NewGuid().ToString());    // GUIDがNonce
        // Whole seconds since the Unix epoch in UTC. For example, one minute past midnight on the
        // epoch day gives "60".
        parameter.Add("oauth_timestamp", ((long)(DateTime.Now.ToUniversalTime()-new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString());

        WebClient webclient = new WebClient();
        // Always signs as GET, and the reply is decoded as UTF-8.
        webclient.Headers["Authorization"] = GetAuthString(AccessMethod.GET, address, parameter);
        return Encoding.UTF8.GetString(webclient.DownloadData(address));
    }
}
}
