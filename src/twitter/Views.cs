/*
 * Value converters for tweet views. A tweet's source is an HTML anchor string, which SgmlReader
 * loads as an XmlDocument. SourceConverter reads the anchor's href, and SourceDisplayConverter
 * reads its link text. IsRetweetConverter turns the presence of a tweet into a visibility.
 */
using System;
using System.Windows.Data;
using System.Xml;
using System.IO;
using ScomberWPF.Prelude;

namespace ScomberWPF.twitter
{
	class IsRetweetConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Any Tweet, such as a retweeted status, is shown; null or any other type collapses
			// the element.
			var tweet = value as Tweet;
			
			return tweet != null
				? System.Windows.Visibility.Visible
				: System.Windows.Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException("IsRetweetConverter.ConvertBack");
		}
	}

	public class SourceConverter : IValueConverter
	{
		/// <summary>
		/// SgmlReader lets loose HTML markup load as an XmlDocument.
		/// </summary>
		public static XmlDocument toXML(StringReader rdr)
		{
			var ret = new XmlDocument();
			ret.Load(new Sgml.SgmlReader { InputStream = rdr });
			return ret;
		}

		static readonly Uri twitter_com = new Uri(@"https://twitter.com/");

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var str = value as string;
			switch(str)
			{
				// "web" has no anchor markup, so it is mapped directly to Twitter's address, as text
				// like an href, and never reaches the parser.
				case "web":
					return twitter_com.AbsoluteUri;
				case null:
					return null;
				default:
					var doc = toXML(new StringReader(str));
					// Expects the root element to be an anchor that carries an href.
					return doc["a"].Attributes["href"].Value;
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			//Uri || null
			return null;
		}
	}

	public class SourceDisplayConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var str = value as string;
			switch (str)
			{
				case "web":
					return "web";
				case null:
					return null;
				default:
					var doc = SourceConverter.toXML(new StringReader(str));
					// bind turns a missing root anchor into null instead of a failure; otherwise
					// it returns the anchor's first child text.
					return doc["a"].bind(a => a.FirstChild.Value);
			}
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}
}
