/*
 * Customer shipping info control that exposes four dependency properties so a parent can set or
 * bind a label text, a label brush, an edit command and an edit button style. The constructor
 * looks up a default button style by resource key. Each CLR property only wraps GetValue and
 * SetValue on its registered property, so binding, styling and direct assignment all go through
 * the dependency property system.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace QBPOSShell.View.Sale
{
    /// <summary>
    /// Interaction logic for ShippingInfoCustomer.xaml
    /// </summary>
    public partial class ShippingInfoCustomer : UserControl
    {
        /// <summary>
        /// Address List Label
        /// </summary>
        public static readonly DependencyProperty AddressListLabelProperty =
            DependencyProperty.Register("AddressListLabel", typeof(string), typeof(ShippingInfoCustomer));

        /// <summary>
        /// Label Brush Dependency Property
        /// </summary>
        public static readonly DependencyProperty LabelBrushProperty =
            DependencyProperty.Register(
                "LabelBrush", 
                typeof(Brush), 
                typeof(ShippingInfoCustomer),
                new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Black)));

        /// <summary>
        /// Edit Command
        /// </summary>
        public static readonly DependencyProperty EditCommandProperty =
            DependencyProperty.Register("EditCommand", typeof(ICommand), typeof(ShippingInfoCustomer));


        /// <summary>
        /// Edit Button Style
        /// </summary>
        public static readonly DependencyProperty EditButtonStyleProperty =
            DependencyProperty.Register("EditButtonStyle", typeof(Style), typeof(ShippingInfoCustomer));

        /// <summary>
        /// Constructor.
        /// </summary>
        public ShippingInfoCustomer()
        {
            InitializeComponent();
            // TryFindResource returns null when the key is not found in the control's resource
            // lookup path, leaving the style unset. This sets a local value, so a value the parent
            // later assigns or binds on this instance replaces it.
            EditButtonStyle = (Style)TryFindResource("EditButton_Style");
        }

        /// <summary>
        /// Address List Label
        /// </summary>
        public string AddressListLabel
        {
            get { return (string)GetValue(AddressListLabelProperty); }
            set { SetValue(AddressListLabelProperty, value); }
        }

        /// <summary>
        /// Label Brush Dependency Property
        /// </summary>
        public Brush LabelBrush
        {
            // Defaults to a black SolidColorBrush from the metadata; the same default instance is
            // shared by every control that does not set its own brush.
            get { return (Brush)GetValue(LabelBrushProperty); }
            set { SetValue(LabelBrushProperty, value); }
        }

        /// <summary>
        /// Edit Command
        /// </summary>
        public ICommand EditCommand
        {
            // No handling for a null command appears here; the property simply stores whatever is
            // bound or assigned.
            get { return (ICommand)GetValue(EditCommandProperty); }
            set { SetValue(EditCommandProperty, value); }
        }

        /// <summary>
        /// Edit Button Style
        /// </summary>
        public Style EditButtonStyle
        {
            get { return (Style)GetValue(EditButtonStyleProperty); }
            set { SetValue(EditButtonStyleProperty, value); }
        }
    }
}
