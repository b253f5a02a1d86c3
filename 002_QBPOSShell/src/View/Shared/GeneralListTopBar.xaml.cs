/*
 * Declares a WPF list top-bar user control whose right-click menu comes from a registered
 * ContextMenu dependency property, so markup can bind or style it.
 */
using System.Windows;
using System.Windows.Controls;
using QBPOSShell.ViewModel;
using QBPOSShell.Presentation;
using ZenvoVel.Logging;

namespace QBPOSShell.View.Shared
{
    /// <summary>
    /// Interaction logic for GeneralListTopBar.xaml
    /// </summary>
    public partial class GeneralListTopBar : UserControl
    {
        public GeneralListTopBar()
        {
            InitializeComponent();
        }

        #region IWT Addon
        // Dependency property to set right mouse click menu
        public static readonly DependencyProperty IWTMenuProperty = DependencyProperty.Register("IWTMenu", typeof(ContextMenu), typeof(GeneralListTopBar));
        /// <summary>
        /// WPF bindings and styles call GetValue and SetValue directly, so logic added to these
        /// accessors may not run.
        /// </summary>
        public ContextMenu IWTMenu
        {
            get { return (ContextMenu)GetValue(IWTMenuProperty); }
            set { SetValue(IWTMenuProperty, value); }
        }
        #endregion
    }
}
