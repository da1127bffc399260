/*
 * Inverts a nullable boolean in both binding directions. Any value that is not a bool, including
 * null, converts to null.
 */
using System;
using System.Windows.Data;

namespace ScomberWPF.prelude
{
	public class NotConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			bool? flag = value as Nullable<bool>;
			return flag != null ? (bool?)!flag.Value : null;
		}

		/// <summary>
		/// Negation is its own inverse, so converting back reuses Convert.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return Convert(value, targetType, parameter, culture);
		}
	}
}
