/*
 * Bottom bar of the sale screen that tells its parent when keyboard focus should leave it. Tab on
 * the last usable button raises OnChangeFocusOnTab, and Shift+Tab on the put-on-hold button raises
 * OnChangeFocusToParentOnShiftTab. Sale subscribes to both to move focus between panels.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Intuit.LORVIVIO.Common;

namespace QBPOSShell.View.Sale
{
    public partial class SaleBottomBar
    {
        #region Fields
        /// <summary>
        /// Tab key state recorded each time keyboard focus is about to leave the bar.
        /// </summary>
        private KeyStates _keyState;
        public event EventHandler OnChangeFocusOnTab;
        public event EventHandler OnChangeFocusToParentOnShiftTab;

        #endregion

        public SaleBottomBar()
        {
            InitializeComponent();
            btnCancel.KeyDown += btnCancel_KeyDown;
            btnSavePrint.KeyDown += btnSavePrint_KeyDown;
            PreviewLostKeyboardFocus += PaymentBtns_PreviewLostKeyboardFocus;
        }

        void btnSavePrint_KeyDown(object sender, KeyEventArgs e)
        {
            // Any modifier other than Shift alone counts, so Ctrl+Tab also leaves the bar.
            if (e.Key == Key.Tab && e.KeyboardDevice.Modifiers != ModifierKeys.Shift )
            {
                if (OnChangeFocusOnTab != null)
                {
                    OnChangeFocusOnTab(this, null);
                }
            }
        }

        void btnCancel_KeyDown(object sender, KeyEventArgs e)
        {
            // Cancel counts as the last stop only while Save/Print is disabled, because then Tab
            // cannot move on to that button.
            if (!btnSavePrint.IsEnabled && e.Key == Key.Tab && e.KeyboardDevice.Modifiers != ModifierKeys.Shift)
            {
                if (OnChangeFocusOnTab != null)
                {
                    OnChangeFocusOnTab(this, null);
                }
            }
        }

        void PaymentBtns_PreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            _keyState = e.KeyboardDevice.GetKeyStates(Key.Tab);
        }

        private void BtnPutonHold_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Only Shift alone counts; Ctrl+Shift+Tab does not raise the event.
            if (e.Key == Key.Tab && e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
            {
                if (OnChangeFocusToParentOnShiftTab != null)
                {
                    OnChangeFocusToParentOnShiftTab(this, null);
                }
            }
        }
    }
}    
