/*
 * Models a status built from an XML node or copied from another status, plus a rate-limit
 * snapshot. The XML constructor validates the required elements, parses each field, unescapes the
 * text, and shifts every entity's offsets so they index the unescaped text. A nested
 * retweeted_status element is parsed recursively into another Tweet. Tweets compare equal by id
 * alone. RateLimitStatus exposes remaining hits and the hourly limit as dependency properties,
 * filled from the hourly-limit and remaining-hits elements of an XML document.
 */
using System;
using System.Linq;
using System.Xml;

namespace ScomberWPF.twitter {
using Prelude;


public class Tweet {



        #region properties
        public long id               { get; private set; }
        public DateTime created_at   { get; private set; }
        public string text           { get; private set; }
        public string source         { get; private set; }
        public bool truncated        { get; private set; }
        public bool favorited        { get; private set; }

        public long? in_reply_to_status_id   { get; private set; }
        public long? in_reply_to_user_id     { get; private set; }
        public string in_reply_to_screen_name { get; private set; }

        // api v1.1
        public bool retweeted        { get; private set; }
        public int retweet_count     { get; private set; }

        // api v1.1
        public user user        { get; private set; }

        // api v1.1
        public Entities entity { get; private set; }

        // api v1.1
        public Tweet retweeted_status { get; private set; }

        /// <summary>
        /// Pairs the unescaped text with entities whose offsets already match it, so one binding
        /// receives both.
        /// </summary>
        public Tuple<string, Entities> rich_text { get { return Tuple.Create(text, entity); } }

        #endregion

        #region operators
        /// <summary>
        /// Reference check first, so two nulls are equal. The object casts stop the null tests from
        /// calling this operator recursively.
        /// </summary>
        public static bool operator == (Tweet lhs, Tweet rhs) {
            if(object.ReferenceEquals(lhs, rhs)) return true;
            if((object)lhs == null || (object)rhs == null) return false;
            return lhs.id == rhs.id;
        }
        public static bool operator != (Tweet lhs, Tweet rhs) {
            return !(lhs == rhs);
        }

        public bool Equals(Tweet tweet) { return this == tweet; }
        #endregion

        #region constructors
        public Tweet(long tweet_id, DateTime created_at, string text, string source, bool truncated, bool favorited, long? in_reply_to_status_id, long? in_reply_to_user_id, string in_reply_to_screen_name, bool retweeted, int retweet_count, user user, Entities entity, Tweet retweeted_status) {
            this.id = tweet_id;
            this.created_at = created_at;
            this.text = text;
            this.source = source;
            this.truncated = truncated;
            this.favorited = favorited;
            this.in_reply_to_status_id = in_reply_to_status_id;
            this.in_reply_to_user_id = in_reply_to_user_id;
            this.in_reply_to_screen_name = in_reply_to_screen_name;

            this.retweeted = retweeted;
            this.retweet_count = retweet_count;

            this.user = user;
            this.entity = entity;
            this.retweeted_status = retweeted_status;
        }
        /// <summary>
        /// Shallow copy: user, entity and the retweeted_status tweet are shared with the source,
        /// not duplicated.
        /// </summary>
        public Tweet(Tweet tw) {
            this.id = tw.id;
            this.created_at = tw.created_at;
            this.text = tw.text;
            this.source = tw.source;
            this.truncated = tw.truncated;
            this.favorited = tw.favorited;
            this.in_reply_to_status_id = tw.in_reply_to_status_id;
            this.in_reply_to_user_id = tw.in_reply_to_user_id;
            this.in_reply_to_screen_name = tw.in_reply_to_screen_name;

            this.retweeted = tw.retweeted;
            this.retweet_count = tw.retweet_count;

            this.user = tw.user;
            this.entity = tw.entity;
            this.retweeted_status = tw.retweeted_status;

        }

        /// <summary>
        /// Only FormatException becomes null; an overflowing number still throws OverflowException.
        /// </summary>
        private long? int64_parse(string s) {
            try {
                return long.Parse(s);
            } catch(FormatException) {}
            return null;
        }

        /// <summary>
        /// Same rule as int64_parse, for 32-bit values.
        /// </summary>
        private int? int_parse(string s) {
            try {
                return int.Parse(s);
            } catch(FormatException) {}
            return null;
        }

        /// <summary>
        /// The &amp;amp; replacement runs last, so "&amp;amp;lt;" becomes "&amp;lt;" and not
        /// "&lt;". Running it first would unescape twice.
        /// </summary>
        private string UnescapeXML(string text) {
            if(text == null) throw new ArgumentNullException("text");
            return text.Replace("&lt;", "<")
                       .Replace("&gt;", ">")
                       .Replace("&amp;", "&");
        }

        /// <summary>
        /// Empty or null text throws. A null entity set is passed through as null beside the
        /// unescaped text.
        /// </summary>
        private Tuple<string, Entities> UnescapeXML(string text, Entities entity) {
            if(string.IsNullOrEmpty(text))
                throw new ArgumentNullException("text");
            
            if(entity == null) {
                return Tuple.Create(UnescapeXML(text), entity);
            }

            // Shrinkage before an offset, e.g. prefix "a &amp; " is 8 chars and unescapes to 4, so
            // d = 4.
            Func<IBoundCore<int>, int> dec =
                b => {
                    // Offsets are taken as positions in the still-escaped text, so only the prefix
                    // before an entity decides its shift.
                    var sb = text.Substring(0, b.begin_offset);
                    return sb.Length - UnescapeXML(sb).Length;
                };
            
            var mentions = entity.mentions.Select(
                            m => {
                                var d = dec(m);
                                // Both ends move by the same shift measured at the start. For
                                // example, begin 8 and end 12 after the prefix "a &amp; " become 4
                                // and 8.
                                return m.WithBound(new Bound(m.begin_offset-d, m.end_offset-d));
                            }).ToList();
                            
            var urls = entity.urls.Select(
                            m => {
                                var d = dec(m);
                                return m.WithBound(new Bound(m.begin_offset-d, m.end_offset-d));
                            }).ToList();
                            
            var hashtags = entity.hashtags.Select(
                            m => {
                                var d = dec(m);
                                return m.WithBound(new Bound(m.begin_offset-d, m.end_offset-d));
                            }).ToList();

            var medias = entity.medias.Select(
                            m => {
                                var d = dec(m);
                                return m.WithBound(new Bound(m.begin_offset-d, m.end_offset-d));
                            }).ToList();
                            
            // The text is unescaped once more here, so callers receive the text and the shifted
            // entities together.
            return Tuple.Create(UnescapeXML(text), new Entities(mentions, urls, hashtags, medias));
        }

        /// <summary>
        /// Throws ArgumentException unless isValidTweetNode accepts the node. Bad numbers in id or
        /// retweet_count still throw from their own parses.
        /// </summary>
        public Tweet(XmlNode node) {
            if(!isValidTweetNode(node))
                throw new ArgumentException("node");
            id = long.Parse(node["id"].FirstChild.Value);

            var created = Twitter.parse_created_at(node["created_at"].FirstChild.Value);
            // Reads Value directly from the parse_created_at result, with no check here.
            created_at = created.Value;

            source = node["source"].FirstChild.Value;

            // Only the exact string "true" is true; "false", null or anything else gives false.
            Func<string, bool> b_parse =
                s => {
                    if(s == "true")  return true;
                    return false;
                };
            // The validation lets truncated be an empty element, so its FirstChild goes through
            // MaybeM.bind instead of being dereferenced.
            truncated = b_parse(MaybeM.bind(node["truncated"].FirstChild, t => t.Value));
            favorited = b_parse(node["favorited"].FirstChild.Value);

            // A missing element, an empty element and non-numeric text all pass through
            // MaybeM.bind or int64_parse rather than failing here.
            in_reply_to_status_id = 
                MaybeM.bind(node["in_reply_to_status_id"], 
                    s => MaybeM.bind(s.FirstChild, 
                        t => int64_parse(t.Value)));
            in_reply_to_user_id = 
                MaybeM.bind(node["in_reply_to_user_id"], 
                    s => MaybeM.bind(s.FirstChild, 
                        t => int64_parse(t.Value)));

            in_reply_to_screen_name =
                MaybeM.bind(node["in_reply_to_screen_name"],
                    s => MaybeM.bind(s.FirstChild,
                        t => t.Value));
            retweeted = b_parse(node["retweeted"].FirstChild.Value);
            // Nullable.Value throws InvalidOperationException when retweet_count is not a number.
            retweet_count = int_parse(node["retweet_count"].FirstChild.Value).Value;
            user = new user(node["user"]);

            // Text and entities are converted together so the offsets stay aligned with the
            // unescaped text.
            var e = UnescapeXML(node["text"].FirstChild.Value, Entities.fromXml(node["entities"]));

            text     = e.Item1;
            entity   = e.Item2;

            // A nested retweeted_status element is parsed with this same constructor, recursively.
            retweeted_status = 
                MaybeM.bind(node["retweeted_status"], 
                    t => new Tweet(t));
        }

        /// <summary>
        /// Requires id, created_at, text, source, truncated, favorited and retweeted to exist.
        /// Favorited and retweeted must hold exactly "true" or "false"; truncated may also be
        /// empty.
        /// </summary>
        private bool isValidTweetNode(XmlNode node) {
            if(node != null &&
               node["id"]   != null &&
               node["created_at"] != null &&
               node["text"] != null &&
               node["source"] != null &&
               node["truncated"] != null &&
               node["favorited"] != null &&
               node["retweeted"] != null &&
                (node["truncated"].FirstChild == null || new string[] {"false", "true"}.Any(s => s == node["truncated"].FirstChild.Value)) &&
                new string[] {"false", "true"}.Any(s => s == node["favorited"].FirstChild.Value) &&
                new string[] {"false", "true"}.Any(s => s == node["retweeted"].FirstChild.Value) )
                    return true;
            return false;
        }
        #endregion

}

public class RateLimitStatus : System.Windows.DependencyObject {
    public class LimitMedia {
        public int      remaining_hits      { get; private set; }
        public long     reset_time_in_seconds { get; private set; }
        public int      daily_limit         { get; private set; }

        public System.DateTime reset_time     { get; private set; }
    }

    /// <summary>
    /// Dependency properties, so WPF bindings are notified when these change.
    /// </summary>
    public int  remaining_hits      {
        get { return (int)GetValue(RemainingHitsProperty); }
        set { SetValue(RemainingHitsProperty, value); }
    }
    public static readonly System.Windows.DependencyProperty RemainingHitsProperty = 
            System.Windows.DependencyProperty.Register("remaining_hits", typeof(int), typeof(RateLimitStatus));
    public long reset_time_in_seconds { get; private set; }
    public int  hourly_limit        {
        get { return (int)GetValue(HourlyLimitProperty); }
        set { SetValue(HourlyLimitProperty, value); }
    }
    public static readonly System.Windows.DependencyProperty HourlyLimitProperty = 
            System.Windows.DependencyProperty.Register("hourly_limit", typeof(int), typeof(RateLimitStatus));

    public System.DateTime  reset_time      { get; private set; }

    public LimitMedia photos { get; private set; }

    public RateLimitStatus(int remain, int hourly_limit) {
        this.remaining_hits = remain; this.hourly_limit = hourly_limit;
    }

    /// <summary>
    /// A null document gives null. A missing element leaves its value at 0.
    /// </summary>
    public static RateLimitStatus fromXml(System.Xml.XmlDocument x) {
        if(x == null) return null;
        int remaining_hits = 0;
        int hourly_limit = 0;
        // Scans the root element's direct children only. Other names are ignored, a repeated name
        // keeps its last value, and non-numeric text makes int.Parse throw.
        foreach(System.Xml.XmlNode item in x.DocumentElement) {
            if(item.Name == "hourly-limit")
                hourly_limit = int.Parse(item.FirstChild.Value);
            if(item.Name == "remaining-hits")
                remaining_hits = int.Parse(item.FirstChild.Value);
        }
        return new RateLimitStatus(remaining_hits, hourly_limit);
    }

}
}
