using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace QBPOSShell.ViewModel.Sale
{
    /// <summary>
    /// Takes an AccountDlgType value and turns it into Visible when it matches the parameter, Collapsed otherwise
    /// </summary>
    public class AccountDlgTypeToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value and the parameter must both be AccountDlgType values. A null or a string
            // parameter from XAML makes the cast throw.
            return (AccountDlgType)value != (AccountDlgType)parameter ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
