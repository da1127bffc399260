/*
 * Models a Twitter user as an immutable record, built either from explicit values or from an XML
 * user node, plus a small color type whose text form is its stored characters. The XML constructor
 * reads each field from a named child element. It treats most fields as required and a few as
 * nullable when their element has no text. Users compare equal by id alone, through the == and !=
 * operators and Equals(user).
 */
using System;
using System.Xml;
using ScomberWPF.Prelude;

namespace ScomberWPF.twitter
{
    // see https://dev.twitter.com/overview/api/users
    // inmutable
    public class user
    {
        /// <summary>
        /// Stores every argument as given, without validation; location, description, url,
        /// utc_offset, time_zone and follow_request_sent may be null.
        /// </summary>
        public user(
            long id, 
            string name, 
            string screen_name, 
            string location, 
            string description, 
            string profile_image_url, 
            string profile_image_url_https, 
            string url, 
            bool is_protected, 
            int followers_count, 
            color profile_background_color, 
            color profile_text_color, 
            color profile_link_color, 
            color profile_sidebar_fill_color, 
            color profile_sidebar_border_color, 
            int friends_count, 
            DateTime created_at, 
            int favourites_count, 
            int? utc_offset, 
            string time_zone, 
            string profile_background_image_url, 
            string profile_background_image_url_https, 
            bool profile_background_tile, 
            bool profile_use_background_image, 
            bool geo_enabled, 
            bool verified, 
            int statuses_count, 
            string lang, 
            bool contributors_enabled, 
            bool? follow_request_sent, 
            int listed_count, 
            bool show_all_inline_media, 
            bool default_profile, 
            bool default_profile_image, 
            bool is_translator
            )
        {
            this.id = id;
            this.name = name;
            this.screen_name = screen_name;
            this.location = location;
            this.description = description;
            this.profile_image_url = profile_image_url;
            this.profile_image_url_https = profile_image_url_https;
            this.url = url;
            this.is_protected = is_protected;
            this.followers_count = followers_count;
            this.profile_background_color = profile_background_color;
            this.profile_text_color = profile_text_color;
            this.profile_link_color =profile_link_color;
            this.profile_sidebar_fill_color = profile_sidebar_fill_color;
            this.profile_sidebar_border_color = profile_sidebar_border_color;
            this.friends_count =friends_count;
            this.created_at = created_at;
            this.favourites_count = favourites_count;
            this.utc_offset = utc_offset;
            this.time_zone = time_zone;
            this.profile_background_image_url = profile_background_image_url;
            this.profile_background_image_url_https = profile_background_image_url_https;
            this.profile_background_tile = profile_background_tile;
            this.profile_use_background_image = profile_use_background_image;
            this.geo_enabled = geo_enabled;
            this.verified = verified ;
            this.statuses_count = statuses_count;
            this.lang = lang ;
            this.contributors_enabled = contributors_enabled;
            this.follow_request_sent = follow_request_sent;
            this.listed_count = listed_count;
            this.show_all_inline_media = show_all_inline_media;
            this.default_profile = default_profile;
            this.default_profile_image = default_profile_image;
            this.is_translator = is_translator;
        }

        /// <summary>
        /// Every field except show_all_inline_media needs its element to exist, and required fields
        /// also need a text child. long.Parse and int.Parse throw on non-numeric text, so a
        /// malformed node fails construction instead of producing defaults.
        /// </summary>
        public user(XmlNode node)
        {
            // Only the exact string "true" yields true; "True", "1" and null all yield false.
            Func<string, bool> bool_of_str = (string b) =>
                b == "true" ? true : false ;

            this.id = long.Parse(node["id"].FirstChild.Value);
            this.name = node["name"].FirstChild.Value;
            this.screen_name = node["screen_name"].FirstChild.Value;
            // An empty element has no FirstChild, so bind yields null instead of throwing; the
            // element itself must still be present.
            this.location = MaybeM.bind(node["location"].FirstChild, (XmlNode s) => s.Value);
            this.description = MaybeM.bind(node["description"].FirstChild, (XmlNode s) => s.Value);
            this.profile_image_url = node["profile_image_url"].FirstChild.Value;
            this.profile_image_url_https = node["profile_image_url_https"].FirstChild.Value;
            this.url = MaybeM.bind(node["url"].FirstChild, (XmlNode s) => s.Value);
            this.is_protected = bool_of_str(node["protected"].FirstChild.Value);
            this.followers_count = int.Parse(node["followers_count"].FirstChild.Value);
            // The colour text is passed to color's constructor exactly as read.
            this.profile_background_color = new color(node["profile_background_color"].FirstChild.Value);
            this.profile_text_color = new color(node["profile_text_color"].FirstChild.Value);
            this.profile_link_color = new color(node["profile_link_color"].FirstChild.Value);
            this.profile_sidebar_fill_color = new color(node["profile_sidebar_fill_color"].FirstChild.Value);
            this.profile_sidebar_border_color = new color(node["profile_sidebar_border_color"].FirstChild.Value);
            this.friends_count = int.Parse(node["friends_count"].FirstChild.Value);
            // Reading .Value on the nullable result throws InvalidOperationException when
            // parse_created_at gives null.
            this.created_at = Twitter.parse_created_at(node["created_at"].FirstChild.Value).Value;
            this.favourites_count = int.Parse(node["favourites_count"].FirstChild.Value);
            // An empty element gives a null offset; otherwise Parse.int_parse produces the stored
            // value.
            this.utc_offset = MaybeM.bind(node["utc_offset"].FirstChild, (XmlNode i) => Parse.int_parse(i.Value));
            this.time_zone = MaybeM.bind(node["time_zone"].FirstChild, (XmlNode s) => s.Value);
            this.profile_background_image_url = node["profile_background_image_url"].FirstChild.Value;
            this.profile_background_image_url_https = node["profile_background_image_url_https"].FirstChild.Value;
            this.profile_background_tile = bool_of_str(node["profile_background_tile"].FirstChild.Value);
            this.profile_use_background_image = bool_of_str(node["profile_use_background_image"].FirstChild.Value);
            this.geo_enabled = bool_of_str( node["geo_enabled"].FirstChild.Value);
            this.verified = bool_of_str(node["verified"].FirstChild.Value);
            this.statuses_count = int.Parse(node["statuses_count"].FirstChild.Value);
            this.lang = node["lang"].FirstChild.Value;
            this.contributors_enabled = bool_of_str(node["contributors_enabled"].FirstChild.Value);
            // The cast to bool? lets bind return null for an empty element, which keeps true,
            // false and absent as three separate states.
            this.follow_request_sent = MaybeM.bind(node["follow_request_sent"].FirstChild, (XmlNode b) => (bool?)bool_of_str(b.Value));
            this.listed_count = int.Parse(node["listed_count"].FirstChild.Value);

            // The only field that tolerates a missing element: both the element and its text go
            // through bind, and a null from either step reaches bool_of_str and becomes false.
            this.show_all_inline_media = bool_of_str(
                MaybeM.bind(
                    node["show_all_inline_media"],
                    (XmlElement n)=> MaybeM.bind(
                        n.FirstChild,
                        (XmlNode m)=> m.Value
                        )
                    )
                );

            this.default_profile = bool_of_str(node["default_profile"].FirstChild.Value);
            this.default_profile_image = bool_of_str(node["default_profile_image"].FirstChild.Value);
            this.is_translator = bool_of_str(node["is_translator"].FirstChild.Value);
        }

        public long id { get; private set; }
        public string name { get; private set; }
        public string screen_name { get; private set; }
        public string location { get; private set; } /* nullable */
        public string description { get; private set; } /* nullable */
        public string profile_image_url { get; private set; }
        public string profile_image_url_https { get; private set; }
        public string url { get; private set; } /* nullable */
        public bool is_protected { get; private set; }
        public int followers_count { get; private set; }
        public color profile_background_color { get; private set; }
        public color profile_text_color { get; private set; }
        public color profile_link_color { get; private set; }
        public color profile_sidebar_fill_color { get; private set; }
        public color profile_sidebar_border_color { get; private set; }
        public int friends_count { get; private set; }
        public DateTime created_at { get; private set; }
        public int favourites_count { get; private set; }
        public int? utc_offset { get; private set; } /* nullable */
        public string time_zone { get; private set; } /* nullable */
        public string profile_background_image_url { get; private set; }
        public string profile_background_image_url_https { get; private set; }
        public bool profile_background_tile { get; private set; }
        public bool profile_use_background_image { get; private set; }
        public bool geo_enabled { get; private set; }
        public bool verified { get; private set; } /* whether the user has a verified badge */
        public int statuses_count { get; private set; }
        public string lang { get; private set; } /* This reflects this users selected language preference, not the language of their tweets */
        public bool contributors_enabled { get; private set; } /* This is a reserverd field for an invite-only feature. */
        public bool? follow_request_sent { get; private set; } /* Nullable */
        public int listed_count { get; private set; } /* number of public lists */
        public bool show_all_inline_media { get; private set; }
        public bool default_profile { get; private set; } /* true if the profile is currently using the default settings or customized */
        public bool default_profile_image { get; private set; } /* true if using the default profile image */
        public bool is_translator { get; private set; } /* if the user is a member of Twitter’s translator community. */

        /// <summary>
        /// The reference check comes first, so two nulls are equal; the object casts compare
        /// references without calling this operator again. Two non-null users are equal when their
        /// ids match, so two objects with id 42 but different names compare equal.
        /// </summary>
        public static bool operator ==(user lhs, user rhs)
        {
            if (object.ReferenceEquals(lhs, rhs))
                return true;
            if ((object)lhs == null || (object)rhs == null)
                return false;
            return lhs.id == rhs.id;
        }

        public static bool operator !=(user lhs, user rhs) { return !(lhs == rhs); }

        /// <summary>
        /// Overloads Equals for user only and delegates to ==, so a null argument gives false.
        /// </summary>
        public bool Equals(user user) { return this == user; }
    }

    public partial struct color
    {
        /// <summary>
        /// Null in a default color; new string on a null array returns an empty string rather than
        /// throwing.
        /// </summary>
        private char[] str;

        /// <summary>
        /// Builds a new string on each call, so a caller cannot change str through the result.
        /// </summary>
        public override string ToString()
        {
            return new string(str);
        }
    }
}
