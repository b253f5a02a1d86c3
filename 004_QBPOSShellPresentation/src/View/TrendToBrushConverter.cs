/*
 * Maps a nullable int to one of five brushes held as dependency properties, so they can be set or
 * bound in XAML. Convert shifts the value down by one and switches on the result: 1 gives
 * DoubleRedBrush, 2 RedBrush, 5 GreenBrush, 6 DoubleGreenBrush, and null or any other number gives
 * GrayBrush. ConvertBack is not supported, so the converter works one way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace QBPOSShell.Presentation.View
{
    public class TrendToBrushConverter : DependencyObject, IValueConverter
    {
        public static readonly DependencyProperty GreenBrushProperty =
            DependencyProperty.Register(
                "GreenBrush",
                typeof(DrawingBrush),
                typeof(TrendToBrushConverter));
        public static readonly DependencyProperty DoubleGreenBrushProperty =
            DependencyProperty.Register(
                "DoubleGreenBrush",
                typeof(DrawingBrush),
                typeof(TrendToBrushConverter));
        public static readonly DependencyProperty RedBrushProperty =
            DependencyProperty.Register(
                "RedBrush",
                typeof(DrawingBrush),
                typeof(TrendToBrushConverter));
        public static readonly DependencyProperty DoubleRedBrushProperty =
            DependencyProperty.Register(
                "DoubleRedBrush",
                typeof(DrawingBrush),
                typeof(TrendToBrushConverter));
        public static readonly DependencyProperty GrayBrushProperty =
            DependencyProperty.Register(
                "GrayBrush",
                typeof(DrawingBrush),
                typeof(TrendToBrushConverter));

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DrawingBrush rslt;

            // Handling null first keeps the unboxing cast below from throwing on it.
            if (value == null)
            {
                rslt = GrayBrush;
            }
            else
            {
                // The value must box as int; a boxed int? with a value does, but a long or double
                // throws InvalidCastException.
                int ind = (int)value - 1;
                // Values 3 and 4 (ind 2 and 3) have no case and fall to default, as do values
                // below 1 or above 6; for example value 4 gives ind 3 and then GrayBrush.
                switch (ind)
                {
                    case 0: rslt = DoubleRedBrush;
                        break;
                    case 1: rslt = RedBrush;
                        break;
                    case 4: rslt = GreenBrush;
                        break;
                    case 5: rslt = DoubleGreenBrush;
                        break;
                    default: rslt = GrayBrush;
                        break;
                }
            }

            return rslt;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// No brush property has a default, so a brush left unset makes Convert return null for the
        /// values that map to it.
        /// </summary>
        public DrawingBrush GreenBrush
        {
            get { return (DrawingBrush)GetValue(GreenBrushProperty); }
            set { SetValue(GreenBrushProperty, value); }
        }

        public DrawingBrush DoubleGreenBrush
        {
            get { return (DrawingBrush)GetValue(DoubleGreenBrushProperty); }
            set { SetValue(DoubleGreenBrushProperty, value); }
        }

        public DrawingBrush RedBrush
        {
            get { return (DrawingBrush)GetValue(RedBrushProperty); }
            set { SetValue(RedBrushProperty, value); }
        }

        public DrawingBrush DoubleRedBrush
        {
            get { return (DrawingBrush)GetValue(DoubleRedBrushProperty); }
            set { SetValue(DoubleRedBrushProperty, value); }
        }

        public DrawingBrush GrayBrush
        {
            get { return (DrawingBrush)GetValue(GrayBrushProperty); }
            set { SetValue(GrayBrushProperty, value); }
        }
    }
}
