using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using QBPOSShell.ViewModel.Sale;

namespace QBPOSShell.ViewModel
{
    /// <summary>
    /// Takes a CreditDlgType value and turns it into Visible when it matches the parameter, Collapsed otherwise
    /// </summary>
    public class CreditDlgViewToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must already be a CreditDlgType. An enum name given as plain XAML text
            // is a string, and the cast fails on it.
            return (CreditDlgType)value == (CreditDlgType)parameter ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
