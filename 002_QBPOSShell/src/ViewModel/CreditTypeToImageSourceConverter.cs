/*
 * Turns a credit card brand name into a pack URI string for its icon image, for use in a one-way
 * WPF binding; a null, empty or unmatched name yields null.
 */
using System;
using System.Windows.Data;

namespace QBPOSShell.ViewModel
{
    public class CreditTypeToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var CCTypeCollections = new [] { "Visa", "MasterCard", "American Express", "Discover", "Diners Club", "JCB" };
            // Matched to the brand names by index, so both arrays must keep the same order and
            // length; Diners Club and JCB both fall back to the base image.
            var CCTypeImageCollections = new []{"ccImageVisa",
                            "ccImageMC",
                            "ccImageAmex",
                            "ccImageDscvr",
                            "ccImageBase",
                            "ccImageBase"};

            var cardType = (string)value;
            if (string.IsNullOrEmpty(cardType)) 
            {
                return null;
            }

            for (var i = 0; i < CCTypeCollections.Length; i++)
            {
                // String.Equals here is ordinal and case-sensitive, so "visa" finds no image and
                // ends with null.
                if (cardType.Equals(CCTypeCollections[i]))
                {
                    return @"/QBPOSShell.Presentation;Component/Image/" + CCTypeImageCollections[i] + ".png";
                }
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
