/*
 * Holds the numeric key pad control and a converter that turns a height into a taller Enter-key
 * height.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace QBPOSShell.Presentation.KeyPad
{
    /// <summary>
    /// Interaction logic for NumPad.xaml
    /// </summary>
    public partial class NumPad : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public NumPad()
        {
            InitializeComponent();
        }
    }

    public class EnterKeyHeightConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Doubles the height and adds 6, so 40 gives 86; null or 0 gives 0. A value that is not a
        /// boxed double fails the cast.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && ((double)value) != 0)
            {
                return ((double)value) * 2 + 6;
            }

            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
