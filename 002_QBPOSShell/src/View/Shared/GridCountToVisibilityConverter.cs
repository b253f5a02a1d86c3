/*
 * Converts an int count to Visible only when it is 0; any other count, null or non-int gives
 * Collapsed. Only one-way use works, because ConvertBack always throws.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace QBPOSShell.View.Shared
{
    public class GridCountToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && value is int)
            {
                return ((int)value == 0) ? Visibility.Visible : Visibility.Collapsed;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
