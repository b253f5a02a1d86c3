using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace QBPOSShell.View.Shared
{
    /// <summary>
    /// "NZVC" of the document item detail templates: a detail field without a value (null, empty
    /// or zero) is collapsed.
    /// </summary>
    public class NullOrZeroToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value as string == string.Empty)
                return Visibility.Collapsed;
            if (value is IConvertible && !(value is string) && !(value is bool) && System.Convert.ToDouble(value, culture) == 0)
                return Visibility.Collapsed;
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
