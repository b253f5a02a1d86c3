/*
 * Returns true when a CreditDlgType binding value equals the CreditDlgType passed as the converter
 * parameter.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using QBPOSShell.ViewModel.Sale;

namespace QBPOSShell.ViewModel
{
    /// <summary>
    /// Takes a CreditDlgType value and converts it into bool
    /// </summary>
    public class CreditDlgViewToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both value and parameter must be boxed CreditDlgType values; anything else, such as
            // a plain string parameter, fails the unboxing cast.
            return (CreditDlgType)value == (CreditDlgType)parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return CreditDlgType.NoMerchantService;
        }
    }
}
