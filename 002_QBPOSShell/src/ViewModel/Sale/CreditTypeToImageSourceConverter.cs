using System;
using System.Windows.Data;

namespace QBPOSShell.ViewModel.Sale
{
    /// <summary>
    /// Converts credit card type names to image source paths.
    /// </summary>
    public class CreditTypeToImageSourceConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The two arrays are matched by index and must stay the same length and order. Diners
            // Club and JCB share the generic base image.
            string[] arrCCTypes = { "Visa", "MasterCard", "American Express", "Discover", "Diners Club", "JCB" };
            string[] arrCCImageSourcesForTypes = { "ccImageVisa", "ccImageMC", "ccImageAmex", "ccImageDscvr", "ccImageBase", "ccImageBase" };

            string imageSourceName = null;
            // The value must be a string or null; any other type makes this cast throw.
            string creditCardTypeFromClass = (string)value;

            if (string.IsNullOrEmpty(creditCardTypeFromClass))
            {
                return null;
            }

            // Matching is exact and case-sensitive. An unknown name returns null, so no image is
            // shown.
            for (int i = 0; i < arrCCTypes.Length; i++)
            {
                if (creditCardTypeFromClass.Equals(arrCCTypes[i]))
                {
                    string image = @"/QBPOSShell.Presentation;Component/Image/" + arrCCImageSourcesForTypes[i] + ".png";
                    return image;
                }
            }

            return imageSourceName;
        }

        /// <summary>
        /// Converts a value that is produced by the binding target back to the binding source
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding is one-way only.
            throw new NotSupportedException();
        }
    }
}
