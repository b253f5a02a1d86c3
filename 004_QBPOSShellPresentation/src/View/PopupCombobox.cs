/*
 * Holds a Text value and a caller-supplied PopupControl. Its drop-down click opens that
 * ContextMenu or Popup directly below the control. Each click anchors the menu or popup here
 * before opening it. A converter alongside turns an enabled flag into a black or silver brush.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;

namespace QBPOSShell.Presentation.View
{
    /// <summary>
    /// Interaction logic for PopupCombobox.xaml
    /// </summary>
    public partial class PopupCombobox
    {
        public PopupCombobox()
        {
            InitializeComponent();
        }
     
        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Text.  
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof (string), typeof (PopupCombobox));


        public object PopupControl
        {
            get { return GetValue(PopupControlProperty); }
            set { SetValue(PopupControlProperty, value); }
        }

        // Using a DependencyProperty as the backing store for PopupControl.  
        public static readonly DependencyProperty PopupControlProperty =
            DependencyProperty.Register("PopupControl", typeof (object), typeof (PopupCombobox));


        /// <summary>
        /// Both supported kinds are anchored to this control and opened below it. Any other
        /// PopupControl value, null included, makes the click do nothing.
        /// </summary>
        private void DropDownButtonClick(object sender, RoutedEventArgs e)
        {
            if (PopupControl is ContextMenu)
            {
                var menu = (ContextMenu) PopupControl;
                menu.PlacementTarget = this;
                menu.Placement = PlacementMode.Bottom;
                menu.IsOpen = true;
            }
            else if (PopupControl is Popup)
            {
                var popup = (Popup) PopupControl;
                popup.PlacementTarget = this;
                popup.Placement = PlacementMode.Bottom;
                popup.IsOpen = true;
            }
        }
    }

    /// <summary>
    /// True gives black and false gives silver; any value that is not a bool, null included, gives
    /// the silver DefaultValue.
    /// </summary>
    public class EnableToBrushConverter : IValueConverter
    {
        /// <summary>
        /// Both brushes are created once per converter instance and shared by every conversion it
        /// performs.
        /// </summary>
        private readonly Brush _grayBrush = new SolidColorBrush(Colors.Silver);
        private readonly Brush _normalBrush = new SolidColorBrush(Colors.Black);

        public Brush DefaultValue
        {
            get { return _grayBrush; }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool)) return DefaultValue;
            return (bool) value ? _normalBrush : _grayBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way conversion is supported.
            throw new NotSupportedException();
        }
    }
}
