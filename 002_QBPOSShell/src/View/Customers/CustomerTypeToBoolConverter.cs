/*
 * Two-way converter between a customer type string and a bool for one type named by the parameter.
 * Convert is true when the value, with spaces turned into underscores, equals the parameter
 * ignoring case; a null value gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace QBPOSShell.View.Customers
{
   public class CustomerTypeToBoolConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         if (value == null)
            return false;
         var member = (string)value;
         // for some reason the Type enumeration uses '_' instead of ' '
         member = member.Replace(' ', '_');
         var propertyBinding = (string) parameter;
         return member.Equals(propertyBinding, StringComparison.CurrentCultureIgnoreCase);
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         var val = (bool) value;
         var propertyBinding = (string)parameter;
         // for some reason the Type enumeration uses '_' instead of ' '
         propertyBinding = propertyBinding.Replace('_', ' ');
         // A checked box returns the parameter with underscores turned back into spaces, for
         // example "A_B" gives "A B"; an unchecked box returns null.
         return val ? propertyBinding : null;
      }
   }
}
