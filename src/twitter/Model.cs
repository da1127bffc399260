/*
 * Presents a tweet for data binding and picks icons for its flags. When the wrapped tweet is a
 * retweet, TweetView answers almost every field from the retweeted original, while retweeter keeps
 * the author of the wrapping tweet. IconConverter maps a favorite, retweet-count, protected or
 * verified value to an image path chosen by the binding parameter.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using ScomberWPF.Prelude;

namespace ScomberWPF.twitter
{
	public class TweetView
	{
		public readonly Tweet impl;

		/// <summary>
		/// For a retweet these fields come from the original status, so id, text and user are the
		/// original's, not the retweet's.
		/// </summary>
		public long id { get { return re != null ? re.id : impl.id; } }
		public DateTime created_at { get { return re != null ? re.created_at : impl.created_at; } }
		public string text { get { return re != null ? re.text : impl.text; } }
		public string source { get { return re != null ? re.source : impl.source; } }
		public bool truncated { get { return re != null ? re.truncated : impl.truncated; } }
		public bool favorited { get { return re != null ? re.favorited : impl.favorited; } }
		public long? in_reply_to_status_id { get { return re != null ? re.in_reply_to_status_id : impl.in_reply_to_status_id; } }
		public long? in_reply_to_user_id { get { return re != null ? re.in_reply_to_user_id : impl.in_reply_to_user_id; } }
		public string in_reply_to_screen_name { get { return re != null ? re.in_reply_to_screen_name : impl.in_reply_to_screen_name; } }
		public bool retweeted { get { return re != null ? re.retweeted : impl.retweeted; } }
		public int retweet_count { get { return re != null ? re.retweet_count : impl.retweet_count; } }
		public user user { get { return re != null ? re.user : impl.user; } }
		public Entities entity { get { return re != null ? re.entity : impl.entity; } }
		public Tweet retweeted_status { get { return impl.retweeted_status; } }
		
		/// <summary>
		/// The author of the wrapping tweet for a retweet, and null for a plain tweet.
		/// </summary>
		public user retweeter { get { return re != null ? impl.user : null; } }
		Tweet re { get { return retweeted_status; } }
		
		public Tuple<string, Entities> rich_text { get { return re != null ? re.rich_text : impl.rich_text; } }

		public TweetView(Tweet body)
		{
			impl = body;
		}
	}
	
	public class IconConverter : IValueConverter
	{
		static readonly string fav_on_icon = @"..\..\image\favorite_on.png";
		static readonly string fav_off_icon = @"..\..\image\favorite.png";
		static readonly string rt_on_icon = @"..\..\image\retweet_on.png";
		static readonly string rt_off_icon = @"..\..\image\retweet.png";
		static readonly string protected_icon = @"..\..\image\key_closed.png";
		static readonly string non_protected_icon = @"..\..\image\key_opened.png";
		static readonly string verified_icon = @"..\..\image\verified.png";
		static readonly string not_verified_icon = @"..\..\image\not_verified.png";
		
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var para = parameter as string;
			// The parameter picks the field. "retweet" expects an int count and lights up above
			// zero, e.g. 3 gives rt_on_icon. The others expect a bool. A value of another type
			// makes .Value throw InvalidOperationException. An unknown parameter gives "".
			var icon = para == "fav" ? (value as bool?).Value ? fav_on_icon : fav_off_icon
				: (para == "retweet") ? (value as int?).Value > 0 ? rt_on_icon : rt_off_icon
				: (para == "protect") ? (value as bool?).Value ? protected_icon : non_protected_icon
				: (para == "verify")  ? (value as bool?).Value ? verified_icon : not_verified_icon
				: "";

			return icon;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var icon = value as string;
			var para = parameter as string;

			// Only "fav" converts back, by comparing the path with fav_on_icon; every other
			// parameter yields null.
			return
				para == "fav"
				? (bool?)(icon == fav_on_icon)
				: null;
		}
	}
}
