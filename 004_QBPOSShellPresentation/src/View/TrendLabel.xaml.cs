/*
 * Code-behind that builds the control from its XAML and exposes a nullable int Trend dependency
 * property; registered without metadata, it starts as null.
 */
using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.Presentation.View
{
    public partial class TrendLabel : UserControl
    {
        public static DependencyProperty TrendProperty = DependencyProperty.Register(
            "Trend",
            typeof(int?),
            typeof(TrendLabel));

        public TrendLabel()
        {
            InitializeComponent();
        }

        public int? Trend
        {
            get { return (int?)GetValue(TrendProperty); }
            set { this.SetValue(TrendProperty, value); }
        }
    }
}
