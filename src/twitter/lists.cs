/*
 * Models a Twitter list as a set of values fixed at construction, built from an XML node by
 * fromXml. mode_parse and mode_string convert between the "public" and "private" strings and the
 * Mode enum.
 */
using System;
using System.Xml;
using ScomberWPF.Prelude;

namespace ScomberWPF.twitter
{
	public class Lists
	{
		public readonly Uri uri;
		public readonly long id;
		public readonly DateTime created_at;
		public readonly Mode mode;

		public string slug { get; private set; }
		public string name { get; private set; }
		public long subscriber_count { get; private set; }
		public long member_count { get; private set; }
		
		public string mode_string {
			get {
				// This is the reverse of mode_parse: "public" parses to public_mode, which prints
				// back as "public".
				switch(mode)
				{
					case Mode.public_mode: return "public";
					case Mode.private_mode: return "private";
					default: return "";
				}
			}
		}
		public string full_name { get; private set; }
		public string description { get; private set; }


		public Lists(string slug, string name, Uri uri, long subscriber_count, long id,
		long member_count, Mode mode, DateTime created_at, string full_name, string description)
		{
			this.slug = slug;
			this.name = name;
			this.uri = uri;
			this.subscriber_count = subscriber_count;
			this.id = id;
			this.member_count = member_count;
			this.mode = mode;
			this.created_at = created_at;
			this.full_name = full_name;
			this.description = description;
		}
		
		public enum Mode { public_mode, private_mode }

		public static Mode? mode_parse(string str)
		{
			// A null or empty string, and any string other than the two known ones, gives null.
			if (string.IsNullOrEmpty(str)) return null;
			switch (str)
			{
				case "public":  return Mode.public_mode;
				case "private": return Mode.private_mode;
				default: return null;
			}
		}

		public static Lists fromXml(XmlNode node)
		{
			// A null node yields a null list rather than an exception.
			if (node == null) return null;
			var slug = node["slug"].FirstChild.Value;
			var name = node["name"].FirstChild.Value;
			// The uri text is kept as a relative Uri.
			var uri  = new Uri(node["uri"].FirstChild.Value, UriKind.Relative);
			// Required fields are unwrapped with .Value, so unparsable text throws; a missing
			// element fails on FirstChild.
			var subscriber_count = Parse.int64_parse(node["subscriber_count"].FirstChild.Value).Value;
			var id   = Parse.int64_parse(node["id"].FirstChild.Value).Value;
			var member_count = Parse.int64_parse(node["member_count"].FirstChild.Value).Value;
			var mode = mode_parse(node["mode"].FirstChild.Value).Value;
			var created_at = Twitter.parse_created_at(node["created_at"].FirstChild.Value).Value;
			var full_name = node["full_name"].FirstChild.Value;
			// Description is the only optional field: an empty element has no FirstChild, and bind
			// gives null instead of throwing.
			var description = node["description"].FirstChild.bind(desc => desc.Value);

			return new Lists(slug, name, uri, subscriber_count, id,
				member_count, mode, created_at, full_name, description);
		}
	}
}
