/*
 * Code-behind for the payments setup page, which builds its markup content and moves focus when
 * the payment preferences popup opens.
 */
namespace QBPOSShell.View.HomePage
{
    using System;
    using System.Windows;
    using System.Windows.Controls.Primitives;
    using Intuit.LORVIVIO.Common;

    public partial class Setup_Payments
    {
        public Setup_Payments() {
            this.InitializeComponent();
        }

        /// <summary>
        /// When the popup opens, focus goes to the auto-save check box.
        /// </summary>
        private void PaymentPrefsPopupOpened(object sender, EventArgs e) {
            XamlHelper.SetFocus(this.autoSaveCheckBox);
        }
    }
}
