/*
 * Multi-binding converter that gives Visible only for exactly two values, an empty string followed
 * by a bool of either value; the bool is only type-checked. Anything else, including a null first
 * value, gives Hidden. ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace QBPOSShell.Presentation.Interactivity
{
    public class WatermarkVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values != null
                && values.Length == 2
                && values[0] is string && values[1] is bool
                && string.IsNullOrEmpty((string)values[0]))
            {
                return Visibility.Visible;
            }

            return Visibility.Hidden;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
