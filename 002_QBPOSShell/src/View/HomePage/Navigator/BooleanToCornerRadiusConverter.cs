/*
 * Maps a boolean binding value to a CornerRadius: true rounds the two left corners by 6, while
 * false, null or any non-boolean value rounds the two right corners.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace QBPOSShell.View.HomePage.Navigator {
    public class BooleanToCornerRadiusConverter : IValueConverter {
        /// <summary>
        /// CornerRadius takes top-left, top-right, bottom-right, bottom-left, so (6,0,0,6) rounds
        /// only the left side.
        /// </summary>
        private readonly CornerRadius _trueRadius = new CornerRadius(6, 0, 0, 6);
        private readonly CornerRadius _falseRadius = new CornerRadius(0, 6, 6, 0);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return value is Boolean && (bool)value ? _trueRadius : _falseRadius;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // One-way only; a binding that writes back to the source gets NotSupportedException.
            throw new NotSupportedException();
        }
    }
}
