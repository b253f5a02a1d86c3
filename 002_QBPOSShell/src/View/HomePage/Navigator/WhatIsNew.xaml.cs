/*
 * User control that hides itself when its button is clicked.
 */
using System.Windows;
using System.Windows.Controls;

namespace QBPOSShell.View.HomePage.Navigator {
    /// <summary>
    /// Interaction logic for WhatIsNew.xaml
    /// </summary>
    public partial class WhatIsNew : UserControl {
        public WhatIsNew() {
            InitializeComponent();

        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e) {
            // Collapsed also frees its layout space, unlike Hidden, and nothing here shows it
            // again.
            Visibility = Visibility.Collapsed;
        }
    }
}
