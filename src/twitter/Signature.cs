/*
 * Builds an OAuth 1.0 HMAC-SHA1 Authorization header value. The constructor collects the OAuth
 * fields (consumer key, a fresh nonce and timestamp, method and version, plus the access token
 * when one is stored) and the caller's request parameters into one sorted map, which AddParameter
 * can extend before signing. GetAuthString percent-encodes that map into the signature base
 * string, signs it with the consumer and token secrets, and writes the entries plus the signature
 * into the header. The nonce and timestamp are fixed per instance, so reusing an instance repeats
 * them.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using ScomberWPF.Properties;

namespace ScomberWPF.twitter
{
    class Signature
    {
        private readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);

        public enum AccessMethod
        {
            GET, POST, DELETE
        }

        /// <summary>
        /// Every parameter to sign, kept sorted by name. The base string and the header both walk
        /// it in this order, and Add throws on a repeated key.
        /// </summary>
        private SortedDictionary<string, string> paramAuth;

        /// <summary>
        /// Works on UTF-8 bytes: ASCII letters, digits and -_.~ pass through, and every other byte
        /// becomes '%' plus two uppercase hex digits. Example: "a b" gives "a%20b", and é (bytes C3
        /// A9) gives "%C3%A9".
        /// </summary>
        private static string PercentEncoding(string str)
        {

            StringBuilder sb = new StringBuilder();
            byte[] bstr = Encoding.UTF8.GetBytes(str);
            foreach (byte b in bstr)
            {
                if (b < 128 && "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789-_.~".IndexOf((char)b) != -1)
                    sb.Append((char)b);
                else
                    sb.Append('%' + string.Format("{0:X2}", b));
            }
            return sb.ToString();
        }


        private static string ParameterEncoding(Uri uri)
        {
            return ParameterEncoding(uri.ToString());
        }

        private static string ParameterEncoding(string str)
        {
            return PercentEncoding(str);
        }


        /// <summary>
        /// Merges the six OAuth fields with extra parameters into a new sorted map. An extra
        /// parameter whose name equals one of the fields makes Add throw ArgumentException.
        /// </summary>
        private static SortedDictionary<string, string> build_signature_base_string_value(
            string consumer_key, string nonce, string timestamp, string signature_method, string version, string token, SortedDictionary<string, string> parameters)
        {
            var pl = new SortedDictionary<string, string>();

            pl.Add("oauth_consumer_key", consumer_key);
            pl.Add("oauth_nonce", nonce);
            pl.Add("oauth_timestamp", timestamp);
            pl.Add("oauth_signature_method", signature_method);
            pl.Add("oauth_version", version);
            pl.Add("oauth_token", token);

            foreach (var kv in parameters)
            {
                pl.Add(kv.Key, kv.Value);
            }

            return pl;
        }

        private static SortedDictionary<string, string> build_signature_base_string_value(
            string consumer_key, string nonce, string timestamp, string signature_method, string version, string token)
        {
            return build_signature_base_string_value(
                consumer_key, nonce, timestamp, signature_method, version, token, new SortedDictionary<string, string>()
                );
        }

        public static string build_signature_base_string(AccessMethod method, Uri url, SortedDictionary<string, string> oauth_parameters)
        {
            var sb = new StringBuilder();

            foreach (var p in oauth_parameters)
            {
                sb.AppendFormat("{0}={1}&", ParameterEncoding(p.Key), ParameterEncoding(p.Value));
            }

            var t = sb.ToString().TrimEnd('&');

            return string.Format("{0}&{1}&{2}", method, ParameterEncoding(url), ParameterEncoding(t));
        }

        public Signature(SortedDictionary<string, string> xs)
        {
            paramAuth = new SortedDictionary<string, string>();
            paramAuth.Add("oauth_consumer_key", Settings.Default.ConsumerKey);
            paramAuth.Add("oauth_nonce", Guid.NewGuid().ToString());
            // Whole seconds since the epoch, truncated by the long cast: 100.9 seconds after it
            // gives "100".
            paramAuth.Add("oauth_timestamp", ((long)(DateTime.Now.ToUniversalTime() - epoch).TotalSeconds).ToString());
            paramAuth.Add("oauth_signature_method", "HMAC-SHA1");
            paramAuth.Add("oauth_version", "1.0");

            foreach(var kv in xs)
            {
                paramAuth.Add(kv.Key, kv.Value);
            }

            // Added after xs, so an oauth_token key supplied by the caller makes this Add throw.
            if (Settings.Default.AccessToken != "")
            {
                paramAuth.Add("oauth_token", Settings.Default.AccessToken);
            }

        }

        /// <summary>
        /// The parameter is signed only if this is called before GetAuthString. A name already
        /// present throws ArgumentException.
        /// </summary>
        public void AddParameter(string param, string value)
        {
            paramAuth.Add(param, value);
        }

        /// <summary>
        /// Can be called more than once, because the signature goes into a copy of the map and
        /// paramAuth itself never gains oauth_signature.
        /// </summary>
        public string GetAuthString(AccessMethod method, Uri url)
        {
            var signature_base_string = build_signature_base_string(method, url, paramAuth);

            var consumer_secret = Settings.Default.ConsumerSecret;
            var access_token_secret = Settings.Default.AccessTokenSecret;

            // The key text is the consumer secret, '&' and the token secret, taken as ASCII bytes;
            // "cs" and "ts" give "cs&ts".
            var hmac1 = new HMACSHA1() { Key = Encoding.ASCII.GetBytes(string.Format("{0}&{1}", consumer_secret, access_token_secret)) };

            SortedDictionary<string, string> sb = new SortedDictionary<string, string>(paramAuth);

            // The 20-byte digest is Base64-encoded. Its '+', '/' and '=' characters are
            // percent-encoded in the header, where '=' becomes %3D.
            sb.Add("oauth_signature",
                Convert.ToBase64String(
                    hmac1.ComputeHash(Encoding.ASCII.GetBytes(signature_base_string))));

            StringBuilder authStringHeader = new StringBuilder("OAuth ");
            foreach (var p in sb)
            {
                switch (p.Key)
                {
                    // oauth_verifier stays in the signed base string but is left out of the
                    // header. Every other entry, including request parameters given to the
                    // constructor, is written as key="encoded value" with the key unencoded.
                    case "oauth_verifier": break;
                    default:
                        authStringHeader.AppendFormat("{0}=\"{1}\",", p.Key, ParameterEncoding(p.Value));
                        break;
                }
                
            }

            return authStringHeader.ToString().TrimEnd(',');
        }

    }
}
