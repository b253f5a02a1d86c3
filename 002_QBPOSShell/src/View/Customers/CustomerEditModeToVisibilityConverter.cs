/*
 * Two one-way converters from CustomerEditMode. The first shows an element only when the mode's
 * name matches the string parameter, ignoring case. The second enables an element only in Normal
 * mode. ConvertBack throws in both.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using QBPOSShell.ViewModel.Customers;

namespace QBPOSShell.View.Customers
{
   public class CustomerEditModeToVisibilityConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         var editMode = (CustomerEditMode) value;
         var request = (string) parameter;

         // For example, mode Normal with parameter "normal" gives Visible. Hidden rather than
         // Collapsed keeps the element's layout space reserved.
         return editMode.ToString().Equals(request, StringComparison.OrdinalIgnoreCase) ? Visibility.Visible : Visibility.Hidden;
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         throw new NotSupportedException();
      }
   }

   public class CustomerEditModeToEnabledConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         var editMode = (CustomerEditMode)value;
         return editMode == CustomerEditMode.Normal;
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         throw new NotSupportedException();
      }
   }
}
