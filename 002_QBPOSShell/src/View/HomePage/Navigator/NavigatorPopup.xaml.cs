/*
 * Code-behind for a popup control whose content, open state and anchor element are dependency
 * properties that hosts can set in code or bind. PurchasingNavigator, for example, looks instances
 * up as resources, points PlacementTarget at a button, and toggles IsOpen from click handlers and
 * from the navigator's IsPopupClosed notification.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace QBPOSShell.View.HomePage.Navigator {
    /// <summary>
    /// Interaction logic for NavigatorPopup.xaml
    /// </summary>
    public partial class NavigatorPopup : UserControl {
        public NavigatorPopup() {
            InitializeComponent();
        }

        public object PopupContent {
            get { return GetValue(PopupContentProperty); }
            set { SetValue(PopupContentProperty, value); }
        }

        public bool IsOpen {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        /// <summary>
        /// Typed as UIElement, so assigning any other type throws; with no default it stays null
        /// until a host sets it.
        /// </summary>
        public UIElement PlacementTarget {
            get { return (UIElement)GetValue(PlacementTargetProperty); }
            set { SetValue(PlacementTargetProperty, value); }
        }

        public static readonly DependencyProperty PopupContentProperty =
            DependencyProperty.Register("PopupContent", typeof(object), typeof(NavigatorPopup));

        /// <summary>
        /// Defaults to false, so the popup starts closed.
        /// </summary>
        public static readonly DependencyProperty IsOpenProperty =
            DependencyProperty.Register("IsOpen", typeof(bool), typeof(NavigatorPopup));

        public static readonly DependencyProperty PlacementTargetProperty =
            DependencyProperty.Register("PlacementTarget", typeof(UIElement), typeof(NavigatorPopup));
    }
}
