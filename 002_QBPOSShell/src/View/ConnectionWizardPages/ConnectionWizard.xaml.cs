/*
 * Code-behind for the wizard frame. The Back, Next and Cancel handlers pass their clicks to the
 * WizardBaseVm set as the DataContext, so the frame keeps no page state of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Intuit.LORVIVIO.Common;

namespace QBPOSShell.View.ConnectionWizardPages
{
    /// <summary>
    /// The connection wizard's frame: the current page with Back, Next and Cancel.
    /// </summary>
    public partial class ConnectionWizard : UserControl
    {
        public ConnectionWizard()
        {
            InitializeComponent();
        }

        private WizardBaseVm Wizard
        {
            get { return (WizardBaseVm)DataContext; }
        }

        private void BackClick(object sender, RoutedEventArgs e)
        {
            // Back and Next move only when the view model allows it, and each call passes a null
            // parameter; Cancel is passed on without a check.
            if (Wizard.CanGoBack(null))
                Wizard.GoBack(null);
        }

        private void NextClick(object sender, RoutedEventArgs e)
        {
            if (Wizard.CanGoNext(null))
                Wizard.GoNext(null);
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            Wizard.CancelWizard(null);
        }
    }
}
