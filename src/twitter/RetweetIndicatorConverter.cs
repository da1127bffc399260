/*
 * Turns a retweeter's name into a "Retweeted by. name" label for a WPF binding; converting back is
 * not supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace ScomberWPF.twitter {

internal class RetweetIndicatorConverter : IValueConverter {

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
        // A non-string value becomes null before it reaches MaybeM.bind.
        return Prelude.MaybeM.bind(value as string, name => "Retweeted by. " + name);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        throw new NotImplementedException("RetweetIndicatorConverter.ConvertBack");
    }
}
}
