/*
 * One-way WPF converter that shows a numeric value as a whole-number percent string, such as 15
 * becoming "15%".
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace QBPOSShell.ViewModel.Inventory
{
    public class PercentFormatterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            else if (value is IConvertible)
            {
                var valueConvertible = value as IConvertible;
                // The IConvertible conversion rounds a fractional value rather than truncating it,
                // and a non-numeric string throws here instead of returning null.
                int intValue = valueConvertible.ToInt32(culture);
                return string.Format("{0:D}%", intValue);
            }
            else
            {
                // Values that cannot be converted, such as arbitrary objects, show as an empty
                // binding value rather than failing.
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported; any write-back from the view throws.
            throw new NotSupportedException();
        }
    }
}
