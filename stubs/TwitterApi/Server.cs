// Stand-in for Twitter's REST API v1 (XML) and its OAuth 1.0a sign-in with a PIN: an HttpListener on
// 127.0.0.1 that answers the calls the client makes, computing each answer from the State it keeps in
// memory and sending it in UTF-8, as Twitter did. Every call is checked for its HMAC-SHA1 signature,
// and each access token has an hourly limit.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml;

namespace TwitterApi
{
    public class Server
    {
        public const int hourly_limit = 350;
        public readonly string root;
        public readonly State state;
        readonly string consumer_key, consumer_secret;
        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, Token> request_tokens = new Dictionary<string, Token>();
        readonly Dictionary<string, Token> access_tokens = new Dictionary<string, Token>();
        readonly Dictionary<string, Func<Call, string>> routes;
        readonly Random random = new Random();

        class Token
        {
            public string secret, pin;
            public Account account;
            public int hits;
            public DateTime window;
        }

        class Call
        {
            public HttpListenerRequest http;
            public NameValueCollection args;
            public Account me;
            public Token token;
            public long id;
        }

        class Refusal : Exception
        {
            public readonly int status;
            public Refusal(int status, string message) : base(message) { this.status = status; }
        }

        public Server(int port, string consumer_key, string consumer_secret)
        {
            root = "http://127.0.0.1:" + port + "/";
            state = new State(root);
            this.consumer_key = consumer_key;
            this.consumer_secret = consumer_secret;
            routes = new Dictionary<string, Func<Call, string>>
            {
                { "GET oauth/request_token", request_token },
                { "GET oauth/authorize", authorize },
                { "GET oauth/access_token", access_token },
                { "GET 1/account/rate_limit_status.xml", rate_limit_status },
                { "GET 1/account/verify_credentials.xml", c => xml(w => state.write_user(w, "user", c.me, root)) },
                { "GET 1/friends/ids.xml", c => id_list(c.me.follows) },
                { "POST 1/users/lookup.xml", users_lookup },
                { "POST 1/friendships/create.xml", c => with_other(c, other => c.me.follows.Add(other.id)) },
                { "POST 1/friendships/destroy.xml", c => with_other(c, other => c.me.follows.Remove(other.id)) },
                { "POST 1/blocks/create.xml", c => with_other(c, other =>
                    {
                        c.me.blocks.Add(other.id);
                        c.me.follows.Remove(other.id);
                        other.follows.Remove(c.me.id);
                    }) },
                { "POST 1/blocks/destroy.xml", c => with_other(c, other => c.me.blocks.Remove(other.id)) },
                { "GET 1/blocks/blocking/ids.xml", c => id_list(c.me.blocks) },
                { "POST 1/statuses/update.xml", update },
                { "GET 1/statuses/home_timeline.xml", c => statuses(c, state.statuses.Where(s => state.in_home_of(c.me, s))) },
                { "GET 1/statuses/mentions.xml", c => statuses(c, state.statuses.Where(s => state.mentioned(s.text).Contains(c.me.id) && !c.me.blocks.Contains(s.user_id))) },
                { "GET 1/lists/statuses.xml", c =>
                    {
                        // Only list_id selects the list here, so a call naming the list by slug
                        // and owner gets 404, whereas Twitter also took slug with
                        // owner_screen_name or owner_id.
                        var members = list(c.args["list_id"]).members;
                        return statuses(c, state.statuses.Where(s => members.Contains(s.user_id)));
                    } },
                { "POST 1/statuses/retweet/{id}.xml", retweet },
                { "POST 1/statuses/destroy/{id}.xml", destroy },
                { "POST 1/favorites/create/{id}.xml", c => { var s = status(c.id); s.favorited_by.Add(c.me.id); return status_xml(c, s); } },
                { "GET 1/direct_messages.xml", c => messages(c, state.messages.Where(m => m.recipient_id == c.me.id)) },
                { "GET 1/direct_messages/sent.xml", c => messages(c, state.messages.Where(m => m.sender_id == c.me.id)) },
                { "POST 1/direct_messages/new.xml", new_message },
                { "GET 1/lists/all.xml", lists_all },
            };
        }

        public void Start()
        {
            listener.Prefixes.Add(root);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); }
                    catch (Exception) { return; }
                    serve(ctx);
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        #region HTTP and OAuth

        void serve(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            int status = 200;
            string body;
            try
            {
                var path = req.Url.AbsolutePath.TrimStart('/');
                var numbered = Regex.Match(path, @"^(.*/)(\d+)\.xml$");
                var call = new Call { http = req, args = new NameValueCollection(req.QueryString) };
                if (numbered.Success)
                {
                    path = numbered.Groups[1].Value + "{id}.xml";
                    call.id = long.Parse(numbered.Groups[2].Value);
                }
                if (req.HasEntityBody)
                    using (var rdr = new StreamReader(req.InputStream))
                        call.args.Add(HttpUtility.ParseQueryString(rdr.ReadToEnd()));
                Func<Call, string> route;
                if (!routes.TryGetValue(req.HttpMethod + " " + path, out route))
                    throw new Refusal(404, "Not found");
                lock (state)
                {
                    if (path.StartsWith("1/"))
                        sign_in(call, path != "1/account/rate_limit_status.xml");
                    body = route(call);
                }
            }
            catch (Refusal e)
            {
                status = e.status;
                body = xml(w =>
                {
                    w.WriteStartElement("hash");
                    w.WriteElementString("request", req.Url.AbsolutePath);
                    w.WriteElementString("error", e.Message);
                    w.WriteEndElement();
                });
            }
            catch (Exception e)
            {
                status = 500;
                body = e.Message;
            }
            var bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = body.StartsWith("<?xml") ? "application/xml" : body.StartsWith("<html>") ? "text/html" : "text/plain";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        /// <summary>
        /// Checks the call's access token and signature, and counts the call against the token's
        /// hourly limit.
        /// </summary>
        void sign_in(Call call, bool counted)
        {
            var token = verify(call.http, call.args, t =>
            {
                Token a;
                if (t == null || !access_tokens.TryGetValue(t, out a))
                    throw new Refusal(401, "Could not authenticate you.");
                return a.secret;
            });
            call.token = access_tokens[token];
            call.me = call.token.account;
            if (DateTime.UtcNow >= call.token.window.AddHours(1))
            {
                call.token.window = DateTime.UtcNow;
                call.token.hits = 0;
            }
            if (counted && ++call.token.hits > hourly_limit)
                throw new Refusal(400, "Rate limit exceeded. Clients may not make more than " + hourly_limit + " requests per hour.");
        }

        /// <summary>
        /// Checks the HMAC-SHA1 signature of the Authorization header over the method, the URL without
        /// its query, the header's oauth_* parameters and the call's query and form parameters. The
        /// key is the consumer secret and the secret that secret_of gives for the header's
        /// oauth_token. Returns that token, null where the header names none.
        /// </summary>
        string verify(HttpListenerRequest req, NameValueCollection args, Func<string, string> secret_of)
        {
            // oauth_timestamp and oauth_nonce only go into the signed text and are not checked
            // themselves, unlike Twitter, which answered 401 to a timestamp far from its clock.
            var oauth = Regex.Matches(req.Headers["Authorization"] ?? "", "(\\w+)=\"([^\"]*)\"").Cast<Match>()
                .ToDictionary(m => m.Groups[1].Value, m => Uri.UnescapeDataString(m.Groups[2].Value));
            string signature, key, token;
            if (!oauth.TryGetValue("oauth_signature", out signature) || !oauth.TryGetValue("oauth_consumer_key", out key) || key != consumer_key)
                throw new Refusal(401, "Could not authenticate you.");
            oauth.TryGetValue("oauth_token", out token);
            var secret = secret_of(token);
            var pairs = oauth.Where(p => p.Key.StartsWith("oauth_") && p.Key != "oauth_signature")
                .Concat(args.AllKeys.Where(k => k != null).SelectMany(k => args.GetValues(k).Select(v => new KeyValuePair<string, string>(k, v))))
                .Select(p => encode(p.Key) + "=" + encode(p.Value))
                .OrderBy(p => p.Substring(0, p.IndexOf('=')), StringComparer.Ordinal).ThenBy(p => p, StringComparer.Ordinal);
            var text = req.HttpMethod + "&" + encode(req.Url.GetLeftPart(UriPartial.Path)) + "&" + encode(string.Join("&", pairs));
            var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(encode(consumer_secret) + "&" + encode(secret)));
            if (Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(text))) != signature)
                throw new Refusal(401, "Could not authenticate you.");
            return token;
        }

        /// <summary>
        /// RFC 3986 percent-encoding of the UTF-8 bytes, as OAuth signs them.
        /// </summary>
        static string encode(string s)
        {
            var sb = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(s))
            {
                if (b < 128 && (char.IsLetterOrDigit((char)b) || "-._~".IndexOf((char)b) >= 0))
                    sb.Append((char)b);
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        string new_secret()
        {
            return Guid.NewGuid().ToString("N");
        }

        string request_token(Call c)
        {
            // oauth_callback is neither required nor read, and the reply always confirms a
            // callback, whereas Twitter's PIN flow expected oauth_callback=oob.
            verify(c.http, c.args, t => "");
            var token = new Token { secret = new_secret() };
            var key = new_secret();
            request_tokens[key] = token;
            return "oauth_token=" + key + "&oauth_token_secret=" + token.secret + "&oauth_callback_confirmed=true";
        }

        /// <summary>
        /// The sign-in page: approves the request token for the account that screen_name names (else
        /// the first) and shows the PIN.
        /// </summary>
        string authorize(Call c)
        {
            Token token;
            if (!request_tokens.TryGetValue(c.args["oauth_token"] ?? "", out token))
                throw new Refusal(404, "Unknown request token");
            // No sign-in form is shown: the token is approved at once for the named account, or
            // the first one, where Twitter asked the user to log in and allow the application.
            token.account = state.account(null, c.args["screen_name"]) ?? state.accounts[0];
            token.pin = random.Next(1000000, 10000000).ToString();
            return "<html><body><p>@" + token.account.screen_name + " allowed the application. PIN: <code>" + token.pin + "</code></p></body></html>";
        }

        string access_token(Call c)
        {
            Token token;
            var key = verify(c.http, c.args, t =>
            {
                if (t == null || !request_tokens.TryGetValue(t, out token))
                    throw new Refusal(400, "Invalid request token");
                return token.secret;
            });
            token = request_tokens[key];
            if (token.pin == null || c.args["oauth_verifier"] != token.pin)
                throw new Refusal(400, "Invalid oauth_verifier");
            request_tokens.Remove(key);
            var access = new Token { secret = new_secret(), account = token.account };
            key = new_secret();
            access_tokens[key] = access;
            return "oauth_token=" + key + "&oauth_token_secret=" + access.secret + "&user_id=" + access.account.id + "&screen_name=" + access.account.screen_name;
        }

        #endregion

        #region API calls

        static string xml(Action<XmlWriter> write)
        {
            var bytes = new MemoryStream();
            using (var w = XmlWriter.Create(bytes, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                write(w);
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        /// <summary>
        /// A root element of type array holding each item as write gives it.
        /// </summary>
        static string array<T>(string element, IEnumerable<T> items, Action<XmlWriter, T> write)
        {
            return xml(w =>
            {
                w.WriteStartElement(element);
                w.WriteAttributeString("type", "array");
                foreach (var item in items)
                    write(w, item);
                w.WriteEndElement();
            });
        }

        static long? number(string s)
        {
            long n;
            return long.TryParse(s, out n) ? n : (long?)null;
        }

        string rate_limit_status(Call c)
        {
            return xml(w =>
            {
                w.WriteStartElement("hash");
                w.WriteElementString("remaining-hits", Math.Max(0, hourly_limit - c.token.hits).ToString());
                w.WriteElementString("hourly-limit", hourly_limit.ToString());
                w.WriteElementString("reset-time-in-seconds", ((long)(c.token.window.AddHours(1) - new DateTime(1970, 1, 1)).TotalSeconds).ToString());
                w.WriteEndElement();
            });
        }

        /// <summary>
        /// All ids come in one page with both cursors 0, where Twitter paged them 5000 at a time.
        /// </summary>
        static string id_list(IEnumerable<long> ids)
        {
            return xml(w =>
            {
                w.WriteStartElement("id_list");
                w.WriteStartElement("ids");
                foreach (var id in ids)
                    w.WriteElementString("id", id.ToString());
                w.WriteEndElement();
                w.WriteElementString("next_cursor", "0");
                w.WriteElementString("previous_cursor", "0");
                w.WriteEndElement();
            });
        }

        /// <summary>
        /// No match gives an empty users array here, where Twitter answered 404, and the limit of
        /// 100 users per call is not applied.
        /// </summary>
        string users_lookup(Call c)
        {
            Func<string, IEnumerable<string>> split = s => (s ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var found = split(c.args["user_id"]).Select(id => state.account(number(id), null))
                .Concat(split(c.args["screen_name"]).Select(name => state.account(null, name)))
                .Where(a => a != null).Distinct();
            return array("users", found, (w, a) => state.write_user(w, "user", a, root));
        }

        /// <summary>
        /// Changes the relation with the account that user_id or screen_name names, and answers it.
        /// </summary>
        string with_other(Call c, Action<Account> change)
        {
            var other = state.account(number(c.args["user_id"]), c.args["screen_name"]);
            if (other == null)
                throw new Refusal(404, "User not found");
            if (other == c.me)
                throw new Refusal(403, "You can't do that to yourself.");
            change(other);
            return xml(w => state.write_user(w, "user", other, root));
        }

        Status status(long id)
        {
            var s = state.statuses.FirstOrDefault(x => x.id == id);
            if (s == null)
                throw new Refusal(404, "No status found with that ID.");
            return s;
        }

        string status_xml(Call c, Status s)
        {
            return xml(w => state.write_status(w, "status", s, c.me, root));
        }

        static void check_length(string text)
        {
            if (string.IsNullOrEmpty(text) || 140 < text.Length)
                throw new Refusal(403, "Text must be 1 to 140 characters.");
        }

        /// <summary>
        /// Text repeating the account's latest status is posted again here, whereas Twitter refused
        /// a duplicate status with 403.
        /// </summary>
        string update(Call c)
        {
            var text = c.args["status"];
            check_length(text);
            var reply_to = state.statuses.FirstOrDefault(s => s.id == number(c.args["in_reply_to_status_id"]));
            return status_xml(c, state.post(c.me, text, reply_to == null ? (long?)null : reply_to.id, null));
        }

        /// <summary>
        /// Retweeting one's own status, or the same status twice, is accepted here; Twitter refused
        /// both with 403.
        /// </summary>
        string retweet(Call c)
        {
            var original = status(c.id);
            original = original.retweeted_status.HasValue ? status(original.retweeted_status.Value) : original;
            var text = "RT @" + state.account(original.user_id, null).screen_name + ": " + original.text;
            return status_xml(c, state.post(c.me, text, null, original.id));
        }

        string destroy(Call c)
        {
            var s = status(c.id);
            if (s.user_id != c.me.id)
                throw new Refusal(403, "You may not delete another user's status.");
            var answer = status_xml(c, s);
            state.statuses.RemoveAll(x => x.id == s.id || x.retweeted_status == s.id);
            return answer;
        }

        /// <summary>
        /// count (default 20, at most 200) items newest first, above since_id and up to max_id.
        /// </summary>
        static IEnumerable<T> page<T>(Call c, IEnumerable<T> items, Func<T, long> id)
        {
            long since_id = number(c.args["since_id"]) ?? 0, max_id = number(c.args["max_id"]) ?? long.MaxValue;
            var count = (int)Math.Min(number(c.args["count"]) ?? 20, 200);
            return items.Where(x => since_id < id(x) && id(x) <= max_id).OrderByDescending(id).Take(count).ToList();
        }

        string statuses(Call c, IEnumerable<Status> found)
        {
            // Retweets are dropped before count is applied, so a page stays full, whereas Twitter
            // counted them toward count and then stripped them, returning fewer items.
            if (c.args["include_rts"] == "0" || c.args["include_rts"] == "false")
                found = found.Where(s => !s.retweeted_status.HasValue);
            var shown = page(c, found, s => s.id);
            return array("statuses", shown, (w, s) => state.write_status(w, "status", s, c.me, root));
        }

        string messages(Call c, IEnumerable<Message> found)
        {
            var shown = page(c, found, m => m.id);
            return array("direct-messages", shown, (w, m) => state.write_message(w, m, root));
        }

        /// <summary>
        /// The recipient need not follow the sender here; Twitter sent a direct message only to a
        /// follower of the sender and answered 403 otherwise.
        /// </summary>
        string new_message(Call c)
        {
            var recipient = state.account(number(c.args["user_id"]), c.args["screen_name"]);
            if (recipient == null)
                throw new Refusal(404, "User not found");
            check_length(c.args["text"]);
            var m = state.send(c.me, recipient, c.args["text"]);
            return xml(w => state.write_message(w, m, root));
        }

        TwitterList list(string id)
        {
            var found = state.lists.FirstOrDefault(l => l.id == number(id));
            if (found == null)
                throw new Refusal(404, "List not found");
            return found;
        }

        string lists_all(Call c)
        {
            var owner = state.account(number(c.args["user_id"]), c.args["screen_name"]) ?? c.me;
            return array("lists", state.lists.Where(l => l.owner_id == owner.id || l.subscribers.Contains(owner.id)), state.write_list);
        }

        #endregion
    }
}
