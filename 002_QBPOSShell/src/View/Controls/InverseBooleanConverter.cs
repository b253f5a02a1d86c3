using System;
using System.Globalization;
using System.Windows.Data;

namespace QBPOSShell.View.Controls
{
    /// <summary>
    /// True for false and false for true, both ways.
    /// </summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
