/*
 * Chooses one of three brushes, held as dependency properties, from an int value and a
 * numeric-string converter parameter used as an index. A null value or parameter gives GrayBrush,
 * a value of 1 gives QuestionMarkBrush for any index, and otherwise gold or gray depends on the
 * clamped index. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace QBPOSShell.Presentation.View
{
    public class RatingToBrushConverter : DependencyObject, IValueConverter
    {
        public static readonly DependencyProperty GoldBrushProperty =
            DependencyProperty.Register(
                "GoldBrush",
                typeof (DrawingBrush),
                typeof (RatingToBrushConverter));

        public static readonly DependencyProperty GrayBrushProperty =
            DependencyProperty.Register(
                "GrayBrush",
                typeof (DrawingBrush),
                typeof (RatingToBrushConverter));

        public static readonly DependencyProperty QuestionMarkBrushProperty =
            DependencyProperty.Register(
                "QuestionMarkBrush",
                typeof (DrawingBrush),
                typeof (RatingToBrushConverter));

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            DrawingBrush rslt;

            if (parameter == null || value == null)
            {
                rslt = GrayBrush;
            }
            else
            {
                // A non-numeric parameter string makes Convert.ToInt32 throw FormatException; the
                // result is then clamped to 0..5, so -3 becomes 0 and 9 becomes 5.
                int ind = System.Convert.ToInt32((string) parameter);

                if (ind < 0)
                {
                    ind = 0;
                }
                else if (ind > 5)
                {
                    ind = 5;
                }

                // The value must be a boxed int for these casts.
                if ((int) value == 1 )
                    rslt = QuestionMarkBrush;
                else
                {
                    // Gold exactly when ind < value - 1: value 4 makes indexes 0 to 2 gold and 3
                    // to 5 gray, value 2 makes only index 0 gold, and value 0 makes every index
                    // gray.
                    rslt = (ind > (int) value - 2)
                        ? (GrayBrush)
                        : GoldBrush;
                }
            }

            return rslt;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public DrawingBrush GoldBrush
        {
            get { return (DrawingBrush) GetValue(GoldBrushProperty); }
            set { SetValue(GoldBrushProperty, value); }
        }

        public DrawingBrush GrayBrush
        {
            get { return (DrawingBrush) GetValue(GrayBrushProperty); }
            set { SetValue(GrayBrushProperty, value); }
        }

        public DrawingBrush QuestionMarkBrush
        {
            get { return (DrawingBrush)GetValue(QuestionMarkBrushProperty); }
            set { SetValue(QuestionMarkBrushProperty, value); }
        }
    }
}
