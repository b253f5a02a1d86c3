/*
 * Code-behind that builds the control from its XAML and exposes a nullable int Rating dependency
 * property; registered without metadata, it starts as null.
 */
using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.Presentation.View
{
    public partial class StarLabel : UserControl
    {
        public static DependencyProperty RatingProperty = DependencyProperty.Register(
            "Rating",
            typeof(int?),
            typeof(StarLabel));

        public StarLabel()
        {
            InitializeComponent();
        }

        public int? Rating
        {
            get { return (int?)this.GetValue(RatingProperty); }
            set { this.SetValue(RatingProperty, value); }
        }
    }
}
