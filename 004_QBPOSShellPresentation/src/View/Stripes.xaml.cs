/*
 * Code-behind that builds the control from its XAML and exposes four dependency properties: a row
 * height, a leading count and two brushes. None is registered with metadata, so RowHeight and
 * LeadingCount start at 0 and both brushes at null until set or bound.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace QBPOSShell.Presentation.View
{
    /// <summary>
    /// Interaction logic for Stripes.xaml
    /// </summary>
    public partial class Stripes : UserControl
    {
        public static readonly DependencyProperty RowHeightProperty =
            DependencyProperty.Register(
              "RowHeight",
              typeof(double),
              typeof(Stripes));
        /// <summary>
        /// Typed int, so SetValue with any other type, such as a double, throws ArgumentException.
        /// </summary>
        public static readonly DependencyProperty LeadingCountProperty =
            DependencyProperty.Register(
            "LeadingCount",
            typeof(int),
            typeof(Stripes));
        /// <summary>
        /// AlternateColor and Color are Brushes, not Colors, so any brush type can be given,
        /// including gradients.
        /// </summary>
        public static readonly DependencyProperty AlternateColorProperty =
            DependencyProperty.Register(
              "AlternateColor",
              typeof(Brush),
              typeof(Stripes));
        public static readonly DependencyProperty ColorProperty =
            DependencyProperty.Register(
              "Color",
              typeof(Brush),
              typeof(Stripes));

        public Stripes()
        {
            InitializeComponent();
        }

        public double RowHeight
        {
            get { return (double)GetValue(RowHeightProperty); }
            set { SetValue(RowHeightProperty, value); }
        }

        public int LeadingCount
        {
            get { return (int)GetValue(LeadingCountProperty); }
            set { SetValue(LeadingCountProperty, value); }
        }

        public Brush AlternateColor
        {
            get { return (Brush)GetValue(AlternateColorProperty); }
            set { SetValue(AlternateColorProperty, value); }
        }

        public Brush Color
        {
            get { return (Brush)GetValue(ColorProperty); }
            set { SetValue(ColorProperty, value); }
        }
    }
}
