using QBPOSShell.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace QBPOSShell.View.HomePage.Navigator {
    /// <summary>
    /// Interaction logic for POSNavigator.xaml
    /// </summary>
    public partial class POSNavigator : UserControl {
        /// <summary>
        /// Shared reports context menu referenced by the reports button (from resources)
        /// </summary>
        private readonly ContextMenu _reportsMenu;

        /// <summary>
        /// Shared preferences context menu referenced by the preferences button (from resources)
        /// </summary>
        private readonly ContextMenu _preferencesMenu;

        public POSNavigator() {
            InitializeComponent();

            // Must run after InitializeComponent, because the button fields and their
            // NavigatorButtonContent exist only once the XAML is loaded.
            _reportsMenu = BindContextMenu("ReportsMenu", reportsButton);
            _preferencesMenu = BindContextMenu("PreferencesMenu", preferencesButton);
        }

        /// <summary>
        /// Attempts to find the named context menu resource and bind it to the given button
        /// (XAML is unable to access the shared resource menus, so it has to be done procedurally).
        /// </summary>
        /// <param name="resourceName">Resource key for the context menu</param>
        /// <param name="button">Button to use as the placement target</param>
        /// <returns>Context menu that was found, or null if the resource is missing</returns>
        private ContextMenu BindContextMenu(string resourceName, ContentControl button) {
            // TryFindResource returns null rather than throwing; the field then stays null and the
            // matching click does nothing.
            var menu = TryFindResource(resourceName) as ContextMenu;
            if (menu == null) {
                return null;
            }

            // For drop-down buttons the menu is anchored to the arrow, and the -6 offset moves it
            // up 6 units to sit closer to it; other buttons anchor to the whole button.
            if (button.Content is NavigatorButtonContent &&
                ((NavigatorButtonContent)button.Content).IsDropDown) {
                menu.PlacementTarget = ((NavigatorButtonContent)button.Content).DropDown;
                menu.VerticalOffset = -6;
            } else {
                menu.PlacementTarget = button;
            }
            // Applies to both anchors, so the menu always opens below its target.
            menu.Placement = PlacementMode.Bottom;
            return menu;
        }

        /// <summary>
        /// Opens the preferences context menu (attached to the preferences button by XAML)
        /// </summary>
        private void PreferencesButtonClick(object sender, RoutedEventArgs e) {
            // Null when the resource was not found.
            if (_preferencesMenu != null) {
                _preferencesMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Opens the reports context menu (attached to the reports button by XAML)
        /// </summary>
        private void ReportsButtonClick(object sender, RoutedEventArgs e) {
            if (_reportsMenu != null) {
                _reportsMenu.IsOpen = true;
            }
        }
    }
}
