/*
 * Converts a bound number to true when it is above zero and to false when it is zero or negative,
 * for one-way bindings only.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace QBPOSShell.View.ConnectionWizardPages
{
    /// <summary>
    /// Takes positive/zero integers and converts them to true/false, respectively
    /// </summary>
    public class PositiveIntegerToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not IConvertible, including null, returns true, and so does one
            // whose ToInt32 throws, such as the string "abc". Doubles are rounded: 0.4 becomes 0
            // and gives false, "5" gives true.
            if (value is IConvertible)
            {
                IConvertible v = (IConvertible)value;
                try
                {
                    return v.ToInt32(CultureInfo.InvariantCulture) > 0;
                }
                catch
                {
                }
            }
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
