using System;
using System.Windows.Data;
using System.Globalization;

namespace ScomberWPF.twitter {

/// <summary>
/// Turns a screen name into its profile URL.
/// </summary>
internal class UsersTwitterProfileConverter : IValueConverter {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
        var screen_name = value as string;
        if(screen_name != null) {
            return "https://twitter.com/" + screen_name;
        }
        // Any non-string or null value shows the literal "unknown" instead of a link.
        return "unknown";
    }


    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        return null;
    }
}
}
