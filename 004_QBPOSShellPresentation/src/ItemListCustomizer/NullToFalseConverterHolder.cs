/*
 * One-way converter: Convert returns true for any non-null value, including an empty string or
 * zero, and false for null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace QBPOSShell.Presentation.ItemListCustomizer
{
    /// <summary>
    /// Converter for "is something selected": null gives false, anything else true.
    /// </summary>
    public class NullToFalseConverterHolder : IValueConverter
    {
        /// <summary>
        /// Shared instance for bindings to reference; the converter keeps no state.
        /// </summary>
        public static readonly NullToFalseConverterHolder Instance = new NullToFalseConverterHolder();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A bool cannot be turned back into the original value, so a binding that writes back
            // through this converter throws.
            throw new NotSupportedException();
        }
    }
}
