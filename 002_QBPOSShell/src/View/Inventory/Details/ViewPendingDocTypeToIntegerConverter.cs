using Intuit.LORVIVIO.Common;
using System;
using System.Windows;
using System.Windows.Data;

namespace QBPOSShell.View.Inventory.Details
{
    /// <summary>
    /// Converts ViewPendingDocType value to an integer preserving the ordering
    /// </summary>
    public class ViewPendingDocTypeToIntegerConverter : IValueConverter
    {
        /// <summary>
        /// Converts the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The cast throws if value is not a ViewPendingDocType, null included. BackOrder,
            // LayAway and Receiving map to 0, 1 and 2, and Unknown or any other value maps to 3,
            // so sorting on the result keeps that order.
            switch ((ViewPendingDocType)value)
            {
                case ViewPendingDocType.BackOrder:
                    return 0;
                case ViewPendingDocType.LayAway:
                    return 1;
                case ViewPendingDocType.Receiving:
                    return 2;
                case ViewPendingDocType.Unknown:
                default:
                    return 3;
            }
        }

        /// <summary>
        /// Converts back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is the inverse of Convert. 0, 1 and 2 give BackOrder, LayAway and Receiving,
            // and 3 or any other int gives Unknown. A value that is not a boxed int throws on the
            // cast.
            switch ((int)value)
            {
                case 0:
                    return ViewPendingDocType.BackOrder;
                case 1:
                    return ViewPendingDocType.LayAway;
                case 2:
                    return ViewPendingDocType.Receiving;
                case 3:
                default:
                    return ViewPendingDocType.Unknown;
            }
        }

    }
}
