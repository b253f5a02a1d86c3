namespace QBPOSShell.View.HomePage
{
    using System;
    using System.Globalization;
    using System.Windows.Data;
    using System.Windows.Media;
    using Intuit.LORVIVIO.QBPOSInterop;

    /// <summary>
    /// Converts a visual state name into a brush.
    /// It shall convert:
    /// - An empty name, or one other than the parameter: blue;
    /// - The VisualState name given as parameter (e.g "SalesTrendsChart", or "NewCustomersChart"): dark gray.
    /// </summary>
    public class StateToBrushConverter : IValueConverter
    {
        /// <summary>
        /// Converts a VisualState name into a color.
        /// </summary>
        /// <param name="value">Current state name.</param>
        /// <param name="targetType">Target type. Not used.</param>
        /// <param name="parameter">State to look for.</param>
        /// <param name="culture">Culture information.</param>
        /// <returns>Returns a brush for the given state.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Casts throw if a non-string is bound; a null or empty value or parameter gives the
            // unselected blue.
            if (String.IsNullOrEmpty((string)value) || String.IsNullOrEmpty((string)parameter))
            {
                return new SolidColorBrush(new Color { A = 255, R = 0x36, G = 0x5E, B = 0xBF });
            }

            // Comparison ignores case, matching how state names are compared in the view model.
            if (!String.Equals((string)value, (string)parameter, StringComparison.OrdinalIgnoreCase))
            {
                return new SolidColorBrush(new Color { A = 255, R = 0x36, G = 0x5E, B = 0xBF });
            }

            // Only an exact state match gets the dark gray. A new brush is made on every call.
            return new SolidColorBrush(new Color { A = 255, R = 0x33, G = 0x33, B = 0x33 });
        }
                
        /// <summary>
        /// Not used.
        /// </summary>
        /// <param name="value">NA.</param>
        /// <param name="targetType">NA.</param>
        /// <param name="parameter">NA.</param>
        /// <param name="culture">NA.</param>
        /// <returns>NA.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Used only one way; two-way bindings through this converter would throw.
            throw new NotSupportedException();
        }
    }
}
