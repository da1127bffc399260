// Stand-in for Twitter's REST API v1: the accounts, statuses, direct messages and lists it keeps in
// memory, and their XML as the v1 API gave it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace TwitterApi
{
    public class Account
    {
        public long id;
        public string screen_name, name, location, description, url, time_zone, lang;
        public int? utc_offset;
        public DateTime created_at;
        public readonly HashSet<long> follows = new HashSet<long>();
        public readonly HashSet<long> blocks = new HashSet<long>();
    }

    public class Status
    {
        public long id, user_id;
        public DateTime created_at;
        public string text;
        public long? in_reply_to_status_id, retweeted_status;
        public readonly HashSet<long> favorited_by = new HashSet<long>();
    }

    public class Message
    {
        public long id, sender_id, recipient_id;
        public DateTime created_at;
        public string text;
    }

    public class TwitterList
    {
        public long id, owner_id;
        public string slug, name, mode, description;
        public DateTime created_at;
        public readonly List<long> members = new List<long>();
        public readonly List<long> subscribers = new List<long>();
    }

    public class State
    {
        public readonly List<Account> accounts = new List<Account>();
        public readonly List<Status> statuses = new List<Status>();
        public readonly List<Message> messages = new List<Message>();
        public readonly List<TwitterList> lists = new List<TwitterList>();
        long next_status_id = 100001, next_message_id = 5001;
        readonly string source;

        /// <summary>
        /// Three accounts, alice following bob and carol, and alice's list of them.
        /// </summary>
        public State(string application_url)
        {
            source = "<a href=\"" + application_url + "\" rel=\"nofollow\">Desktop client</a>";
            var at = new DateTime(2010, 4, 1, 9, 0, 0, DateTimeKind.Utc);
            accounts.Add(new Account { id = 11, screen_name = "alice", name = "Alice", location = "Tokyo", description = "Tea & <code>",
                url = "http://alice.example/", utc_offset = 32400, time_zone = "Tokyo", lang = "ja", created_at = at });
            accounts.Add(new Account { id = 12, screen_name = "bob", name = "Bob", lang = "en", created_at = at.AddDays(1) });
            accounts.Add(new Account { id = 13, screen_name = "carol", name = "Carol", description = "Caf\u00e9", lang = "en", created_at = at.AddDays(2) });
            accounts[0].follows.UnionWith(new long[] { 12, 13 });
            var friends = new TwitterList { id = 21, owner_id = 11, slug = "friends", name = "friends", mode = "public", description = "", created_at = at.AddDays(3) };
            friends.members.AddRange(new long[] { 12, 13 });
            lists.Add(friends);
        }

        public Account account(long? id, string screen_name)
        {
            return accounts.FirstOrDefault(a => id.HasValue ? a.id == id : string.Equals(a.screen_name, screen_name, StringComparison.OrdinalIgnoreCase));
        }

        public Status post(Account by, string text, long? in_reply_to_status_id, long? retweeted_status)
        {
            var s = new Status { id = next_status_id++, user_id = by.id, created_at = DateTime.UtcNow, text = text,
                in_reply_to_status_id = in_reply_to_status_id, retweeted_status = retweeted_status };
            statuses.Add(s);
            return s;
        }

        public Message send(Account sender, Account recipient, string text)
        {
            var m = new Message { id = next_message_id++, sender_id = sender.id, recipient_id = recipient.id, created_at = DateTime.UtcNow, text = text };
            messages.Add(m);
            return m;
        }

        /// <summary>
        /// The accounts whose statuses make up the account's home timeline.
        /// </summary>
        public bool in_home_of(Account viewer, Status s)
        {
            return s.user_id == viewer.id || viewer.follows.Contains(s.user_id) && !viewer.blocks.Contains(s.user_id);
        }

        public IEnumerable<long> mentioned(string text)
        {
            return Regex.Matches(text, @"@(\w+)").Cast<Match>().Select(m => account(null, m.Groups[1].Value)).Where(a => a != null).Select(a => a.id);
        }

        #region XML

        static string date(DateTime d)
        {
            return d.ToString("ddd MMM dd HH:mm:ss +0000 yyyy", CultureInfo.InvariantCulture);
        }

        static string text(bool b) { return b ? "true" : "false"; }

        /// <summary>
        /// The text with &lt;, &gt; and &amp; escaped, as Twitter gave a status's text.
        /// </summary>
        static string escape(string s)
        {
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// No nested status element with the account's latest status is written, which Twitter's v1
        /// user XML included.
        /// </summary>
        public void write_user(XmlWriter w, string element, Account a, string root)
        {
            w.WriteStartElement(element);
            w.WriteElementString("id", a.id.ToString());
            w.WriteElementString("name", a.name);
            w.WriteElementString("screen_name", a.screen_name);
            w.WriteElementString("location", a.location ?? "");
            w.WriteElementString("description", a.description ?? "");
            w.WriteElementString("profile_image_url", root + "profile_images/" + a.screen_name + "_normal.png");
            w.WriteElementString("profile_image_url_https", root + "profile_images/" + a.screen_name + "_normal.png");
            w.WriteElementString("url", a.url ?? "");
            w.WriteElementString("protected", "false");
            w.WriteElementString("followers_count", accounts.Count(f => f.follows.Contains(a.id)).ToString());
            foreach (var c in new[] { "background", "text", "link", "sidebar_fill", "sidebar_border" })
                w.WriteElementString("profile_" + c + "_color", c == "text" ? "333333" : "C0DEED");
            w.WriteElementString("friends_count", a.follows.Count.ToString());
            w.WriteElementString("created_at", date(a.created_at));
            w.WriteElementString("favourites_count", statuses.Count(s => s.favorited_by.Contains(a.id)).ToString());
            w.WriteElementString("utc_offset", a.utc_offset.ToString());
            w.WriteElementString("time_zone", a.time_zone ?? "");
            w.WriteElementString("profile_background_image_url", root + "images/themes/theme1/bg.png");
            w.WriteElementString("profile_background_image_url_https", root + "images/themes/theme1/bg.png");
            w.WriteElementString("profile_background_tile", "false");
            w.WriteElementString("profile_use_background_image", "true");
            w.WriteElementString("geo_enabled", "false");
            w.WriteElementString("verified", "false");
            w.WriteElementString("statuses_count", statuses.Count(s => s.user_id == a.id).ToString());
            w.WriteElementString("lang", a.lang);
            w.WriteElementString("contributors_enabled", "false");
            w.WriteElementString("follow_request_sent", "");
            w.WriteElementString("listed_count", lists.Count(l => l.members.Contains(a.id)).ToString());
            w.WriteElementString("show_all_inline_media", "false");
            w.WriteElementString("default_profile", "true");
            w.WriteElementString("default_profile_image", "true");
            w.WriteElementString("is_translator", "false");
            w.WriteEndElement();
        }

        /// <summary>
        /// A status as the viewer sees it: favorited and retweeted say what the viewer did.
        /// </summary>
        public void write_status(XmlWriter w, string element, Status s, Account viewer, string root)
        {
            var reply_to = statuses.FirstOrDefault(r => r.id == s.in_reply_to_status_id);
            var reply_user = reply_to == null ? null : account(reply_to.user_id, null);
            w.WriteStartElement(element);
            w.WriteElementString("created_at", date(s.created_at));
            w.WriteElementString("id", s.id.ToString());
            w.WriteElementString("text", escape(s.text));
            w.WriteElementString("source", source);
            w.WriteElementString("truncated", "false");
            w.WriteElementString("favorited", text(s.favorited_by.Contains(viewer.id)));
            w.WriteElementString("in_reply_to_status_id", reply_to == null ? "" : reply_to.id.ToString());
            w.WriteElementString("in_reply_to_user_id", reply_user == null ? "" : reply_user.id.ToString());
            w.WriteElementString("in_reply_to_screen_name", reply_user == null ? "" : reply_user.screen_name);
            w.WriteElementString("retweet_count", statuses.Count(r => r.retweeted_status == s.id).ToString());
            w.WriteElementString("retweeted", text(statuses.Any(r => r.retweeted_status == s.id && r.user_id == viewer.id)));
            write_user(w, "user", account(s.user_id, null), root);
            var original = statuses.FirstOrDefault(r => r.id == s.retweeted_status);
            if (original != null)
                write_status(w, "retweeted_status", original, viewer, root);
            // Entities are always written, as include_entities is not read here, whereas Twitter
            // added them only on request; geo, coordinates, place and contributors are left out.
            write_entities(w, s.text, true);
            w.WriteEndElement();
        }

        public void write_message(XmlWriter w, Message m, string root)
        {
            var sender = account(m.sender_id, null);
            var recipient = account(m.recipient_id, null);
            w.WriteStartElement("direct_message");
            w.WriteElementString("id", m.id.ToString());
            w.WriteElementString("sender_id", sender.id.ToString());
            w.WriteElementString("text", m.text);
            w.WriteElementString("recipient_id", recipient.id.ToString());
            w.WriteElementString("created_at", date(m.created_at));
            w.WriteElementString("sender_screen_name", sender.screen_name);
            w.WriteElementString("recipient_screen_name", recipient.screen_name);
            write_user(w, "sender", sender, root);
            write_user(w, "recipient", recipient, root);
            write_entities(w, m.text, false);
            w.WriteEndElement();
        }

        /// <summary>
        /// Mentions of known accounts, links and hashtags found in the text; with escaped set, the
        /// offsets count characters of the escaped text.
        /// </summary>
        void write_entities(XmlWriter w, string raw, bool escaped)
        {
            Func<int, string> at = i => (escaped ? escape(raw.Substring(0, i)).Length : i).ToString();
            Action<string, Match, Action> entity = (element, m, body) =>
            {
                w.WriteStartElement(element);
                w.WriteAttributeString("start", at(m.Index));
                w.WriteAttributeString("end", at(m.Index + m.Length));
                body();
                w.WriteEndElement();
            };
            w.WriteStartElement("entities");
            w.WriteStartElement("user_mentions");
            // An @ right after a letter or digit, as in an e-mail address, still counts as a
            // mention here, and \w also takes non-ASCII letters, whereas Twitter took only ASCII
            // letters, digits and underscores, not preceded by such a character.
            foreach (Match m in Regex.Matches(raw, @"@(\w+)"))
            {
                var a = account(null, m.Groups[1].Value);
                if (a != null)
                    entity("user_mention", m, () =>
                    {
                        w.WriteElementString("id", a.id.ToString());
                        w.WriteElementString("screen_name", a.screen_name);
                        w.WriteElementString("name", a.name);
                    });
            }
            w.WriteEndElement();
            w.WriteStartElement("urls");
            foreach (Match m in Regex.Matches(raw, @"https?://[^\s<>""]+"))
                entity("url", m, () =>
                {
                    w.WriteElementString("url", m.Value);
                    w.WriteElementString("display_url", Regex.Replace(m.Value, "^https?://", ""));
                    w.WriteElementString("expanded_url", m.Value);
                });
            w.WriteEndElement();
            w.WriteStartElement("hashtags");
            // An all-digit tag such as #123 becomes a hashtag here, unlike Twitter, which needed a
            // letter in it.
            foreach (Match m in Regex.Matches(raw, @"#(\w+)"))
                entity("hashtag", m, () => w.WriteElementString("text", m.Groups[1].Value));
            w.WriteEndElement();
            w.WriteEndElement();
        }

        public void write_list(XmlWriter w, TwitterList l)
        {
            var owner = account(l.owner_id, null);
            // No owner user element is written inside the list, unlike Twitter's list XML.
            w.WriteStartElement("list");
            w.WriteElementString("id", l.id.ToString());
            w.WriteElementString("name", l.name);
            w.WriteElementString("full_name", "@" + owner.screen_name + "/" + l.slug);
            w.WriteElementString("slug", l.slug);
            w.WriteElementString("description", l.description);
            w.WriteElementString("subscriber_count", l.subscribers.Count.ToString());
            w.WriteElementString("member_count", l.members.Count.ToString());
            w.WriteElementString("uri", "/" + owner.screen_name + "/" + l.slug);
            w.WriteElementString("mode", l.mode);
            w.WriteElementString("created_at", date(l.created_at));
            w.WriteEndElement();
        }

        #endregion
    }
}
