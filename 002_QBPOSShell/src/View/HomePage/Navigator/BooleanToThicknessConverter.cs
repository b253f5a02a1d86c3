/*
 * Maps a boolean binding value to a 1-unit border Thickness: true leaves out the right edge, while
 * false, null or any non-boolean value leaves out the left edge.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace QBPOSShell.View.HomePage.Navigator {
    public class BooleanToThicknessConverter : IValueConverter {
        /// <summary>
        /// Thickness takes left, top, right, bottom, so (1,1,0,1) has no right border.
        /// </summary>
        private readonly Thickness _trueThickness = new Thickness(1, 1, 0, 1);
        private readonly Thickness _falseThickness = new Thickness(0, 1, 1, 1);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return value is Boolean && (bool)value ? _trueThickness : _falseThickness;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // One-way only; a binding that writes back to the source gets NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
