using System;
using System.Globalization;
using System.Windows.Data;

namespace QBPOSShell.Presentation.View
{
    /// <summary>
    /// MultiConverter used for picking an alternating background color
    /// </summary>
    public class LeadingCountToColorConverter : IMultiValueConverter
    {
        /// <summary>
        /// Take 3 values: LeadingCount, AlternateColor, Color and return
        /// AlternateColor if LeadingCount is even, otherwise Color.
        /// </summary>
        /// <param name="values">LeadingCount, AlternateColor, Color</param>
        /// <param name="targetType">not used</param>
        /// <param name="parameter">not used</param>
        /// <param name="culture">not used</param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            int leadingCount;
            try
            {
                // A missing or non-int first value, such as an unset binding, throws here and
                // yields null.
                leadingCount = (int)values[0];
            }
            catch (Exception)
            {
                return null;
            }
            // C# remainder keeps the sign. For example, -3 % 2 is -1, so negative odd counts still
            // pick Color.
            return (leadingCount % 2 != 0) ? values[2] : values[1];
        }

        /// <summary>
        /// Not supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
