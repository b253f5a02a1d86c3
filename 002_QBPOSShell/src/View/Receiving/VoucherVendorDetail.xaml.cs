using System;
using System.Windows;
using System.Windows.Controls;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;

namespace QBPOSShell.View.Receiving
{
    /// <summary>
    /// Interaction logic for VoucherVendorDetail.xaml
    /// </summary>
    public partial class VoucherVendorDetail : UserControl
    {
        /// <summary>
        /// Occurs when [on change focus on tab].
        /// </summary>
        public event EventHandler OnChangeFocusOnTab;

        /// <summary>
        /// Initializes a new instance of the <see cref="VoucherVendorDetail"/> class.
        /// </summary>
        public VoucherVendorDetail()
        {
            InitializeComponent();
            // Subscribed after InitializeComponent, because btnRemoveVendor is assigned only once
            // the markup is loaded.
            btnRemoveVendor.LostFocus += new RoutedEventHandler(btnRemoveVendor_LostFocus);
        }

        #region LostFocus(will be fired when the focus moved away from the button)
        /// <summary>
        /// Handles the LostFocus event of the btnRemoveVendor control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        void btnRemoveVendor_LostFocus(object sender, RoutedEventArgs e)
        {
            // Focus moving to another element inside this control is ignored. OnChangeFocusOnTab
            // is raised only when focus leaves the control entirely.
            if (!this.IsKeyboardFocusWithin)
            {
                if (this.OnChangeFocusOnTab != null)
                {
                    // Handlers receive null event args and must not read them.
                    this.OnChangeFocusOnTab.Invoke(this, null);
                }
            }
        }
        #endregion

        public void GetFocusToCloseRemoveBtn()
        {
            XamlHelper.SetFocus(this.btnRemoveVendor);
        }
    }
}
