using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace QBPOSShell.ViewModel.Sale
{
    /// <summary>
    /// Maps a SaleEditSingleFieldsType value to a visibility: when it matches
    /// the value given as parameter the element is shown, otherwise it is collapsed.
    /// </summary>
    public class FieldTypeForEditToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both values are cast to SaleEditSingleFieldsType. A parameter that is a string or of
            // another type throws instead of collapsing the element.
            return (SaleEditSingleFieldsType)value == (SaleEditSingleFieldsType)parameter ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
