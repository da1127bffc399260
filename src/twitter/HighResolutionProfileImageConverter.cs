/*
 * A one-way binding converter that turns a user into a larger profile image URL by removing the
 * "_normal" size suffix from profile_image_url.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace ScomberWPF.twitter
{
    class HighResolutionProfileImageConverter : IValueConverter
    {
        static readonly Uri profile_image = new Uri("http://api.twitter.com/1/users/profile_image");

        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            user user = value as user;
            if (null != user)
            {
                // For example, ".../abc_normal.png" becomes ".../abc.png". A URL without
                // "_normal." is returned unchanged.
                return user.profile_image_url.Replace("_normal.", ".");
            }
            else
            {
                // Any value that is not a user, including null, converts to null.
                return null;
            }
        }

        public Object ConvertBack(Object value, Type targetTypes, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("HighResolutionProfileImageConverter.ConvertBack");
        }
    }
}
